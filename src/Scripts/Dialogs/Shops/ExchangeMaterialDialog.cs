/*
 * Shows a material shop whose products come from the saved game data. The player buys one for gems
 * and, off Steam, can pay one gem to regenerate the whole list. Rows are built by coroutines
 * started from updateDisplay, optionally staggered with a sound per row, and their handles are
 * kept so a new rebuild can stop an unfinished one. While a staggered build runs, bUpdatingBlocks
 * is set and the refresh button is grayed; the row with the last index re-enables it. A
 * once-per-second tick updates the countdown to the next automatic regeneration.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.UI;
using System.Collections.Generic;

public class ExchangeMaterialDialog : MyDialog {

    public GameObject remainTimePanel;
    public GameObject lblRefreshTimeValue;
    public GameObject btnRefresh;

    private MaterialProduct selectedProduct = null;
    private GameObject selectedBlock = null;

    /// <summary>
    /// Snapshot of the product list taken by updateDisplay. doClickBlock fetches the list again
    /// rather than reading this field.
    /// </summary>
    private List<MaterialProduct> products = null;

    private float elapsedTime = 0f;

    //For animation
    private int total = 0;
    /// <summary>
    /// total holds the row count of the current build, which each row compares with its index to
    /// find the last one. This flag is true while a staggered build is running.
    /// </summary>
    private bool bUpdatingBlocks = false;
    /// <summary>
    /// Handles of the current build's row coroutines, stopped and cleared at the start of every
    /// updateDisplay.
    /// </summary>
    private List<Coroutine> blockCoroutines = new List<Coroutine>();

    protected override void Awake() {

        base.Awake();

        templateBlock.SetActive(false);

        // On Steam the refresh button and countdown are hidden, so the paid refresh and the timer
        // are only offered on other platforms.
        bool bActive = !GameManager.isPlatformSteam();
        btnRefresh.SetActive(bActive);
        remainTimePanel.SetActive(bActive);
    }

    protected override void Start() {        

        base.Start();

        string str = MyUtils.getString("S_MATERIAL_SHOP_DLG_TITLE");
        MyUtils.changeText(lblTitle, str);

    }

    protected override void Update() {

        base.Update();

        //this is a timer, set the update time to every 1 second
        elapsedTime += Time.deltaTime;
        // Accumulates frame time and calls tick roughly once a second. Resetting to zero drops any
        // time beyond one second.
        if (elapsedTime > 1f) {

            //reset the elapsed time
            elapsedTime = 0f;

            tick();
        }
    }

    private void tick() {

        updateRefreshTime();
    }

    public override bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true) {

        if (base.show(mode, bPlaySoundEffect)) {

            //does it need to update the order list?
            if (GameData.instance.checkLastRefreshMaterialProductsTime()) {
                // When game data reports the list as due for regeneration, rows appear at 0.5 s
                // intervals with a sound each. Otherwise they appear quietly at 0.1 s intervals.
                updateDisplay(true, 0.5f);
            }
            else {
                updateDisplay(false, 0.1f);
            }

            updateRefreshTime();

            return true;
        }

        return false;
    }

    private void updateRefreshTime() {

        int elapsedTime = GameData.instance.getElapsedSecondsFromLastGenerateMaterialProductTime();
        // Counts down from a 7200 s cycle: 1800 s after the last generation it shows 5400 s.
        int remainTime = 7200 - elapsedTime;
        string str = MyUtils.getTimeStringShort(remainTime, false);

        MyUtils.changeText(lblRefreshTimeValue, str);
    }

    public void updateDisplay(bool bProcessEffect = false, float interval = 0) {

        int index = 0;

        //stop the pending block creations
        foreach (Coroutine co in blockCoroutines) {
            // Stopping rows that are still waiting on their delay keeps them from adding blocks of
            // the old list after the panel is rebuilt.
            if (co != null) StopCoroutine(co);
        }
        blockCoroutines.Clear();
        // A stopped build never reaches its last row, so the button is re-enabled here instead of
        // staying gray.
        if (bUpdatingBlocks) {
            didFinishUpdateBlocks();
        }

        //remove the old blocks
        MyUtils.removeAllChildren(displayPanel);

        products = GameData.instance.getMaterialProducts();
        if (products != null) {
            total = products.Count;

            //for each product...
            if (products.Count > 0) {

                foreach (MaterialProduct product in products) {

                    //calc the delay time for animation
                    float delay = index * interval;

                    // Delays grow with the index: at 0.5 s intervals the fourth row (index 3)
                    // appears after 1.5 s.
                    createProductBlock(product, delay, index, bProcessEffect);

                    index++;
                }

                //disable refresh button during the animation
                if (interval > 0) {
                    // The flag is set after all coroutines have started. Each one first yields on
                    // WaitForSeconds, so none reaches its last-row check before this line. With
                    // interval 0 the flag stays false, and the last row only re-enables the
                    // button.
                    bUpdatingBlocks = true;
                    disableRefreshButton(btnRefresh);
                }

            }
            else {

                //the shop is empty...
                Vector2 boundary = MyUtils.getBoundarySize(displayPanel.transform.parent);

                string text = MyUtils.getString("S_NO_DATA");
                GameObject label = MyUtils.createTextGameObject(text, MyColor.textColor, 32, TextAnchor.MiddleCenter);
                label.SetSize(new Vector2(400f, 50f));
                label.transform.SetParent(displayPanel.transform);
                // Centers the "no data" label in the visible area. A 600x400 parent puts it at
                // (300, -200); y is negative because the content grows downward.
                label.transform.localPosition = new Vector2(boundary.x / 2f, -boundary.y / 2f);
            }
        }
    }

    private void didFinishUpdateBlocks() {

        bUpdatingBlocks = false;

        //enable refresh button
        enableRefreshButton(btnRefresh);
    }

    private void disableRefreshButton(GameObject btn) {

        // Disables the button and grays every direct child, so a refresh cannot start while rows
        // are still appearing.
        MyUtils.disableButton(btn, false);

        foreach (Transform child in btn.transform) {
            MyUtils.grayscale(child);
        }
    }

    private void enableRefreshButton(GameObject btn) {

        MyUtils.enableButton(btn, false);

        foreach (Transform child in btn.transform) {
            MyUtils.resetMaterial(child.gameObject);
        }
    }

    public void createProductBlock(MaterialProduct product, float delay, int index, bool bProcessEffect = false) {

        blockCoroutines.Add(StartCoroutine(_createProductBlock(product, delay, index, bProcessEffect)));
    }

    /// <summary>
    /// Runs after its delay, builds one row at its slot and stores the row's 0-based index for
    /// doClickBlock.
    /// </summary>
    IEnumerator _createProductBlock(MaterialProduct product, float delay, int index, bool bProcessEffect = false) {

        yield return new WaitForSeconds(delay);

        float padding = 10f;
        Vector2 blockSize = templateBlock.GetSize();
        float x = 0;
        float y = index * -(blockSize.y + padding);

        //instance of the block object
        GameObject block = Instantiate(templateBlock);
        block.name = "Product " + (index + 1);
        block.transform.SetParent(displayPanel.transform);

        block.transform.localScale = new Vector2(1f, 1f);
        block.transform.localPosition = new Vector2(x, y);

        RectTransform rt = (RectTransform)block.GetComponent<RectTransform>();
        rt.offsetMin = new Vector2(0, rt.offsetMin.y);
        rt.offsetMax = new Vector2(0, rt.offsetMax.y);

        block.SetActive(true);

        //save the value into the block
        MyCustValue custVal = block.GetComponent<MyCustValue>();
        // Stored 0-based, unlike the gold shop's 1-based rows, so doClickBlock uses it directly as
        // a list index.
        custVal.num1 = index;

        Transform imgObj = block.transform.Find("Image");
        Sprite sprite = ItemMaterial.getSpriteByType(product.type);
        MyUtils.changeSprite(imgObj, sprite);

        Transform numberObj = block.transform.Find("Number");
        MyUtils.changeText(numberObj, product.amount.ToString());

        Transform gemNumberObj = block.transform.Find("Gem Number");
        MyUtils.changeText(gemNumberObj, product.gems.ToString());

        if (bProcessEffect) {
            SoundManager.play("generate_tavern_monster");
        }

        //if its the last iteration..
        if (index == (total - 1)) {
            // The row whose index is total - 1 ends the build and re-enables the refresh button.
            didFinishUpdateBlocks();
        }

        // Each row stretches the scroll content to its own bottom edge. With 100-high blocks and
        // 10 padding, index 2 sits at y -220 and sets the height to 320. With increasing delays
        // the last row runs last and leaves the height covering the whole list.
        float totalHeight = -block.transform.localPosition.y + blockSize.y;

        //adjusting the scroll height
        RectTransform dprt = displayPanel.GetComponent<RectTransform>();
        dprt.sizeDelta = new Vector2(dprt.sizeDelta.x, totalHeight);

        displayPanel.transform.localPosition = new Vector2(0, 0);
    }

    public void doRefresh() {

        // A refresh costs one gem. The same value appears in the confirmation and is checked and
        // charged again in confirmedRefreshOk.
        int reqG = 1;
        string msg = MyUtils.getString("S_CONFIRM_REFRESH_MATERIAL_PRODUCTS", reqG);

        Sprite icon = MyUtils.getSpriteFromSheet("icon_gem", null);
        string text = reqG.ToString();

        //show the alert
        scene.confirmCust(msg, confirmedRefreshOk, null, icon, text, 50f);
    }

    public void confirmedRefreshOk() {

        int gems = GameData.instance.getGem();
        int reqGems = 1;

        // The balance is checked before anything is deducted, so a failed check leaves gems and
        // products unchanged.
        if (gems >= reqGems) {

            //decrease gems
            GameData.instance.decreaseGem(reqGems);
            scene.showPlayerInfo();

            // Regenerates every product and then redraws with the animated 0.5 s build. It also
            // updates the market crates if that scene exists and restarts the countdown display.
            GameData.instance.generateAllMaterialProducts();

            //update GUI
            updateDisplay(true, 0.5f);

            if(MarketScene.instance != null) {
                MarketScene.instance.showMaterialCrates();
            }

            //update refresh time
            updateRefreshTime();
        }
        else {

            //delay for being sure that the previous alert will be closed!
            MyUtils.delayProcess(0.1f, () => {
                string msg = MyUtils.getString("S_ALERT_GEM_IS_NOT_ENOUGH", reqGems);
                scene.alert(msg);
                SoundManager.playError();
            });
        }
    }

    public override void doClickBlock() {

        base.doClickBlock();

        GameObject selectedObject = MyUtils.getSelectedGUI();
        if (selectedObject != null) {

            selectedBlock = selectedObject;

            MyCustValue custVal = selectedObject.GetComponent<MyCustValue>();
            int index = custVal.num1; //get the value

            List<MaterialProduct> products = GameData.instance.getMaterialProducts();

            // Accepts 0 to Count - 1, matching the 0-based index stored on each row.
            if (index >= 0 && index < products.Count) {

                selectedProduct = products[index];
                if (selectedProduct != null) {

                    scene.confirm("S_CONFIRM_EXCHANGE_MATERIAL", confirmedPurchase, null);
                }
                else {
                    MyUtils.logWarning("cannot find the selected product");
                }

            }
            else {
                MyUtils.logWarning("selected index value is wrong! " + index);
            }
        }
        else {
            MyUtils.logWarning("there is no selected game object");
        }

    }

    private void confirmedPurchase() {

        //purchase item
        MyUtils.delayProcess(0.1f, () => {
            if (selectedProduct != null) {

                //check gems
                int gems = GameData.instance.getGem();
                int requiredGems = selectedProduct.gems;
                if (gems >= requiredGems) {

                    //decrease gem
                    GameData.instance.decreaseGem(requiredGems);
                    // The product is removed from game data before updateDisplay runs. The
                    // argument-less redraw then renumbers the remaining rows quietly with no
                    // delay, so their stored indices match the shortened list again.
                    scene.showPlayerInfo();

                    //purchase
                    GameData.instance.increaseMaterial(selectedProduct.type, selectedProduct.amount);

                    //remove the current order from the order list
                    GameData.instance.removeMaterialProduct(selectedProduct);

                    SoundManager.play("buy");

                    //Update GUI
                    updateDisplay();

                    //call the MarketScene to show the amount of material
                    if(MarketScene.instance != null) {
                        MarketScene.instance.showMaterialCrates();
                    }

                    // selectedProduct still references the removed product here, so its type and
                    // amount are still available for the animation.
                    playBuyMaterialAnimation(selectedProduct);
                }
                else {
                    SoundManager.play("error");
                    //show the message
                    scene.alert("S_ALERT_GEM_IS_NOT_ENOUGH");
                }

                selectedProduct = null;

            }
            else {
                MyUtils.logWarning("there is no selected product.");
                SoundManager.play("error");
            }


        });

    }

    /// <summary>
    /// Play the feedback aniamtion after user purchased the material
    /// </summary>
    private void playBuyMaterialAnimation(MaterialProduct product) {

        // One flying icon per ten units, rounded, with at least one: 34 gives 3, and 4 gives 0,
        // which is raised to 1.
        int materialAmount = Mathf.RoundToInt(product.amount / 10f);
        if (materialAmount < 1) materialAmount = 1;

        scene.playFlyingMaterialAnimation(product.type, materialAmount);
    }
}
