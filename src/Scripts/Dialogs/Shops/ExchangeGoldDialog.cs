/*
 * Lists gold bundles that the player buys with gems, one row per product in the game manager's
 * gold product list. show rebuilds the rows through updateDisplay. Each row stores its 1-based
 * position, so doClickBlock can map a click back to the list and ask for confirmation. Confirming
 * deducts the gems, credits the gold, refreshes the player info and plays a coin animation whose
 * size grows with the bundle. selectedProduct carries the choice from the click to the confirmed
 * purchase and is cleared afterwards.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Collections.Generic;

public class ExchangeGoldDialog : MyDialog {

    private GoldProduct selectedProduct = null;
    private GameObject selectedBlock = null;

    protected override void Awake() {

        base.Awake();

        // The template is only a source for copies. Hiding it keeps it out of the visible list,
        // Instantiate still clones it, and each clone is activated explicitly.
        templateBlock.SetActive(false);

    }

    protected override void initText() {

        base.initText();

        string str = MyUtils.getString("S_PAWNSHOP_DLG_TITLE");
        MyUtils.changeText(lblTitle, str);
    }

    public override bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true) {

        if (base.show(mode, bPlaySoundEffect)) {
                        
            updateDisplay();

            return true;
        }

        return false;
    }

    /// <summary>
    /// Destroys every row and recreates all of them from the current product list, so calling it
    /// again does not duplicate rows.
    /// </summary>
    public void updateDisplay() {

        float y = 0;
        float padding = 10f;
        int index = 0;
        Vector2 blockSize = templateBlock.GetSize();

        //remove the old blocks
        MyUtils.removeAllChildren(displayPanel);

        List<GoldProduct> products = Singleton<GameManager>.Instance.getGoldProducts();
        if (products != null) {

            //for each product...
            foreach (GoldProduct product in products) {

                float x = 0;
                // Rows stack downward: with a 100-high block and 10 padding, row 0 sits at y 0,
                // row 1 at -110 and row 2 at -220.
                y = index * -(blockSize.y + padding);

                int order = (index + 1);

                //instance of the block object
                GameObject theObj = Instantiate(templateBlock);
                theObj.name = "Product " + order;
                theObj.transform.SetParent(displayPanel.transform);

                theObj.transform.localScale = new Vector2(1f, 1f);
                theObj.transform.localPosition = new Vector2(x, y);

                RectTransform rt = (RectTransform)theObj.GetComponent<RectTransform>();
                // Zeroing the horizontal offsets stretches the row across the panel width while
                // keeping the template's vertical offsets.
                rt.offsetMin = new Vector2(0, rt.offsetMin.y);
                rt.offsetMax = new Vector2(0, rt.offsetMax.y);

                theObj.SetActive(true);

                //save the value into the block
                MyCustValue custVal = theObj.GetComponent<MyCustValue>();
                // Stored 1-based, so the first product is 1. doClickBlock subtracts 1, and the
                // same number picks the "gold_product_N" sprite.
                custVal.num1 = order;

                Transform imagePlaceHolder = theObj.transform.Find("Image");
                Sprite avatar = MyUtils.getSpriteFromSheet("gold_product_" + order, null);
                MyUtils.changeSprite(imagePlaceHolder, avatar);

                Transform lblName = theObj.transform.Find("Title");
                MyUtils.changeText(lblName, product.title);

                Transform lblAmount = theObj.transform.Find("Number");
                MyUtils.changeText(lblAmount, product.amount.ToString());

                Transform lblGemAmount = theObj.transform.Find("Gem Number");
                MyUtils.changeText(lblGemAmount, product.gems.ToString());

                y = -y + blockSize.y;
                index++;
            }
        }

        // Scrolls the panel back to the top after the rebuild.
        displayPanel.transform.localPosition = new Vector2(0, 0);
    }

    public override void doClickBlock() {

        base.doClickBlock();

        GameObject selectedObject = MyUtils.getSelectedGUI();
        if (selectedObject != null) {

            selectedBlock = selectedObject;

            MyCustValue custVal = selectedObject.GetComponent<MyCustValue>();
            int index = custVal.num1; //get the value

            List<GoldProduct> products = Singleton<GameManager>.Instance.getGoldProducts();

            // Valid stored values run from 1 to Count, matching the 1-based order written in
            // updateDisplay.
            if (index > 0 && index <= products.Count) {

                selectedProduct = products[index - 1];
                if (selectedProduct != null) {

                    string msg = MyUtils.getString("S_CONFIRM_EXCHANGE_PRODUCT", selectedProduct.title);
                    scene.confirm(msg, confirmedPurchase, null);
                }
                else {
                    MyUtils.logWarning("cannot find the selected product");
                }

            }
            else {
                MyUtils.logWarning("index value is wrong! " + index);
            }
        }
        else {
            MyUtils.logWarning("there is no selected game object");
        }
    }

    private void confirmedPurchase() {

        //purchase item
        MyUtils.delayProcess(0.1f, () => {
            // The purchase runs in a callback 0.1 s after confirmation, so it reads
            // selectedProduct as it is at that moment.
            if (selectedProduct != null) {

                //check gems
                int requiredGems = selectedProduct.gems;
                // decreaseGem's result decides the branch. When it reports false, no gold is
                // credited and a not-enough-gems alert is shown.
                if (GameData.instance.decreaseGem(requiredGems)) {
                    scene.showPlayerInfo();

                    //purchase
                    GameData.instance.increaseMoney(selectedProduct.amount);

                    SoundManager.play("buy");

                    playBuyGoldAnimation(selectedProduct);
                }
                else {
                    SoundManager.play("error");
                    //show the message
                    scene.alert("S_ALERT_GEM_IS_NOT_ENOUGH");
                }

                // Cleared on both success and failure, so a later confirmation without a new click
                // logs that there is no product.
                selectedProduct = null;

            }
            else {
                MyUtils.logWarning("there is no selected product.");
                SoundManager.play("error");
            }
        });
    }

    /// <summary>
    /// Play the feedback aniamtion after user purchased the gold
    /// </summary>
    private void playBuyGoldAnimation(GoldProduct product) {

        int coinAmount = 0;

        // Thresholds pick the coin count: 250000 gives 30, 50000 gives 12 and 5000 gives 4.
        // Exactly 20000 already falls in the middle tier.
        if (product.amount >= 200000) {

            coinAmount = 30;
        }
        else if (product.amount >= 20000) {
            coinAmount = 12;
        }
        else {
            coinAmount = 4;
        }

        scene.playFlyingGoldAnimation(coinAmount);
    }
        

}
