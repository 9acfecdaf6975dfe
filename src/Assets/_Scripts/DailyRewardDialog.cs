/*
 * Shows a seven-day login reward track and pays out a reward when a claim button is pressed. show
 * reads the count of consecutive login days into unlockedDays. A coroutine then builds one block
 * per day, index 0 to 6, each with a chest sprite, a reward icon and amount, and either a claim
 * button, a claimed label or neither. doGetReward finds the pressed block through the UI event
 * system, reads the block's index label, records the claim in GameData and calls earnReward, which
 * grants gold or a random special material scaled by player level. The reward tables in
 * getRewardNumber, getRewardType and getSpriteName all key on the same 0-based index.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DailyRewardDialog : MyDialog
{
    public enum Reward
    {
        Gold,
        SpecialMaterial
    }

    /// <summary>
    /// Bottom edge of the last placed block, passed to setContentHeight once all seven blocks
    /// exist.
    /// </summary>
    private float totalHeight = 0f;
    private GameObject selectedBlock;
    /// <summary>
    /// Next day index for the build coroutine; updateDisplay resets it to 0.
    /// </summary>
    private int tmpIndex;
    /// <summary>
    /// Blocks with an index below this value are claimable, so a value of 3 opens days 1 to 3.
    /// </summary>
    private int unlockedDays; // 最多能領到的天數

    public DailyRewardDialog()
    {
    }

    protected override void Awake() {
        base.Awake();
        templateBlock.SetActive(false);
    }
    
    public bool show() {
        if (base.show(AnimationMode.Slide)) {
            unlockedDays = GameData.instance.serialLoginDays;
            MyUtils.removeAllChildren(displayPanel.transform);
            
            string text = MyUtils.getString("S_DAILY_REWARD_DLG_TITLE");
            MyUtils.changeText(lblTitle, text);

            displayPanel.transform.localPosition = new Vector2(0f, 0f);
            updateDisplay();

            return true;
        }

        return false;
    }

    public void updateDisplay() {
        tmpIndex = 0;
        MyUtils.removeAllChildren(displayPanel);
        StartCoroutine(showNextData());
    }

    private void didUpdateDisplay() {
        setContentHeight(totalHeight);
    }

    /// <summary>
    /// Builds one block, yields, then starts itself again until indexes 0 to 6 exist, then sets the
    /// content height.
    /// </summary>
    IEnumerator showNextData() {
        if (tmpIndex < 7) {
            createBlock(tmpIndex++);
            yield return new WaitForSeconds(0);
            StartCoroutine(showNextData());
        }
        else {
            didUpdateDisplay();
        }
    }

    private GameObject createBlock(int index) {
        if (templateBlock != null) {
            var blockSize = templateBlock.GetSize();
            var blockH = (int)blockSize.y;

            var block = Instantiate(templateBlock);
            block.transform.SetParent(displayPanel.transform);
            block.transform.localScale = new Vector2(1f, 1f);
            block.SetActive(true);

            var padding = 10;
            var day = index + 1; // from 1
            // Claims are stored per 1-based day, while blocks and reward tables use the 0-based
            // index.
            bool bClaimed = GameData.instance.getDailyRewardClaimed(day);

            // 此Block是第n天
            var indexObj = block.transform.Find("Index");
            // Holds the 0-based index, not the day number; doGetReward parses this text back, so
            // it must stay a plain integer.
            MyUtils.changeText(indexObj, index.ToString());

            // 圖案
            var imageName = getSpriteName(index, bClaimed);
            var image = block.transform.Find("Image");
            var sprite = MyUtils.getSpriteFromSheet(imageName);
            MyUtils.changeSprite(image, sprite);

            // 獲獎天數
            var dayObj = block.transform.Find("Day");
            string dayStr = MyUtils.getString("S_DAY_N", index + 1);
            MyUtils.changeText(dayObj.gameObject, dayStr);

            // 獎勵條件
            var rewardImg = block.transform.Find("Reward Icon");
            Reward type = getRewardType(index);
            if (type == Reward.Gold) {
                imageName = "icon_gold";
            }
            else if (type == Reward.SpecialMaterial) {
                imageName = "icon_material_random";
            }
            sprite = MyUtils.getSpriteFromSheet(imageName);
            MyUtils.changeSprite(rewardImg, sprite);
            
            // 獎勵數值
            var rewardTextNode = block.transform.Find("Reward Number");
            var number = getRewardNumber(index);
            dayStr = "+" + number;
            MyUtils.changeText(rewardTextNode.gameObject, dayStr);
            
            // 按鈕
            var claimButton = block.transform.Find("Claim Button").gameObject;
            var claimedText = block.transform.Find("Claimed Text").gameObject;
            
            var buttonText = claimButton.transform.Find("Text").gameObject;
            MyUtils.changeText(buttonText, MyUtils.getString("S_CLAIM"));
            MyUtils.changeText(claimedText, MyUtils.getString("S_CLAIMED"));

            // Days past the login streak show neither button nor label; unlocked days show the
            // button until claimed, then the label.
            if (index < unlockedDays) {
                claimButton.SetActive(!bClaimed);
                claimedText.SetActive(bClaimed);
            }
            else {
                claimButton.SetActive(false);
                claimedText.SetActive(false);
            }
            
            // Same layout rule as the report list: row n sits at y = -n*(height + 10).
            var posY = index * -(blockH + padding);
            block.transform.localPosition = new Vector2(0f, posY);

            RectTransform rect = block.GetComponent<RectTransform>();
            // Sets the left and right offsets to 0 while keeping the vertical ones.
            rect.offsetMin = new Vector2(0, rect.offsetMin.y);
            rect.offsetMax = new Vector2(0, rect.offsetMax.y);
            totalHeight = -posY + blockSize.y;

            return block;
        }
        else {
            return null;
        }
    }

    /// <summary>
    /// Base amounts are gold for indexes 0, 1, 2, 4 and 5 and material counts for 3 and 6; any
    /// other index gives 0. The base is multiplied by 1 + level/99*4 and rounded, so level 0 gives
    /// 1x and level 99 gives 5x. For example, index 0 at level 50 gives 200 * 3.0202 ≈ 604, and
    /// index 6 at level 99 gives 20.
    /// </summary>
    private int getRewardNumber(int index) {
        int money = 0;
        switch (index) {
            case 0:
                money = 200;
                break;
            case 1:
                money = 300;
                break;
            case 2:
                money = 500;
                break;
            case 3:
                money = 2;
                break;
            case 4:
                money = 700;
                break;
            case 5:
                money = 1000;
                break;
            case 6:
                money = 4;
                break;
        }

        var level = GameData.instance.getPlayerLevel();
        var percent = 1f + level / 99f * 4f;
        
        money = Mathf.RoundToInt(money * percent);
        return money;
    }

    /// <summary>
    /// Indexes 3 and 6 give a special material; every other index gives gold.
    /// </summary>
    private Reward getRewardType(int index) {
        Reward type = Reward.Gold;
        if (index == 3 || index == 6) {
            type = Reward.SpecialMaterial;
        }
        return type;
    }

    /// <summary>
    /// Chest style a is used for indexes 0 and 1, b for 2, 4 and 5, c for 3 and d for 6. The suffix
    /// is 2 when claimed and 1 otherwise, so index 4 unclaimed gives chest_b_1.
    /// </summary>
    private string getSpriteName(int index, bool bClaimed) {
        string name = "chest_a_";
        if (index == 2 || index == 4 || index == 5) {
            name = "chest_b_";
        }
        else if (index == 3) {
            name = "chest_c_";
        }
        else if (index == 6) {
            name = "chest_d_";
        }

        name += (bClaimed ? "2" : "1");
        return name;
    }

    // 被：按下 Claim 按鈕時
    public void doGetReward() {
        // The pressed button is taken from the event system's current selection, and its direct
        // parent must be the block holding the Index, Claimed Text and Image children.
        var clickedBtn = EventSystem.current.currentSelectedGameObject;
        if (clickedBtn != null) {
            selectedBlock = clickedBtn.transform.parent.gameObject;
            log("selectedBlock: " + selectedBlock);

            var indexObj = selectedBlock.transform.Find("Index");
            if (indexObj != null) {
                var text = indexObj.GetComponent<Text>();
                var selectedIndex = int.Parse(text.text);
                log("selectedIndex: " + selectedIndex);

                var day = selectedIndex + 1;
                // The claim is saved before the reward is granted and before the button hides.
                GameData.instance.setDailyRewardClaimed(day, true);
                earnReward(selectedIndex);
                
                // Updates the block in place rather than rebuilding the list.
                clickedBtn.SetActive(false);
                
                var claimedText = clickedBtn.transform.parent.Find("Claimed Text").gameObject;
                claimedText.SetActive(true);

                var imageName = getSpriteName(selectedIndex, true);
                var image = clickedBtn.transform.parent.Find("Image");
                var sprite = MyUtils.getSpriteFromSheet(imageName);
                MyUtils.changeSprite(image, sprite);
            }
            else {
                logWarning("cannot find the node.");
            }
        }
        else {
            MyUtils.logWarning("cannot find the selected button.");
            SoundManager.playError();
        }
    }

    private void earnReward(int index) {
        int count = getRewardNumber(index);
        var type = getRewardType(index); 
        if (type == Reward.Gold) {
            GameData.instance.increaseMoney(count);

            // Plays one flying coin per full 100 gold, using integer division: 604 gold plays 6
            // coins, and under 100 plays none.
            int goldCount = count / 100;
            scene.playFlyingGoldAnimation(goldCount);
        }
        else if (type == Reward.SpecialMaterial) {
            // The material is picked at random from the special list on each claim, and its amount
            // is the same level-scaled count shown on the block.
            List<ItemMaterial.Type> list = ItemMaterial.getSpecialMaterialTypeList();
            int rdIndex = MyUtils.randomInt(list.Count);
            ItemMaterial.Type mType = list[rdIndex];
            GameData.instance.increaseMaterial(mType, count);

            int materialCount = count;
            scene.playFlyingMaterialAnimation(mType, materialCount);
        }
        
        SoundManager.playPickUp();
        // Player info is refreshed one second after the reward is granted.
        MyUtils.delayProcess(1f, delegate {
           scene.showPlayerInfo(true); 
        });
    }
}
