/*
 * Shows a dialog for choosing a shop strategy, and refuses to open while a strategy is already
 * running, reporting the remaining time instead. Clicking a block reads its strategy type from
 * MyCustValue. Only Promotion does anything: it asks for confirmation showing the gold cost, then
 * charges the player and starts the strategy.
 */
using UnityEngine;

public class StrategyDialog : MyDialog
{
    override protected void Awake()
    {
        base.Awake();
    }

    override protected void Start()
    {
        base.Start();
    }

    override protected void initText()
    {
        MyUtils.changeText(lblTitle, MyUtils.getString(Strings.S_STRATEGY_DLG_TITLE));
    }

    override public bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true)
    {
        if (TempData.instance.isProcessingStrategy()) {

            int remainMoment = TempData.instance.strategy.remainTime;
            string msg = MyUtils.getString(Strings.S_ALERT_THERE_IS_ALREADY_A_STRATEGY, remainMoment);
            scene.alert(msg);

        } else {
            // The dialog object is activated before base.show is called. The labels are only
            // rewritten when base.show reports that the dialog opened.
            gameObject.SetActive(true);

            if (base.show(AnimationMode.Slide)) {
                // Strategy block 내용 바꾸기
                Transform tr = displayPanel.transform.Find("Promotion Block");
                GameObject lbl = tr.Find("Text").gameObject;
                string txt = MyUtils.getString(Strings.S_STRATEGY_PROMOTION);
                MyUtils.changeText(lbl, txt);

                tr = displayPanel.transform.Find("Hire Block");
                lbl = tr.Find("Text").gameObject;
                txt = MyUtils.getString(Strings.S_STRATEGY_HIRE_EMPLOYEE);
                MyUtils.changeText(lbl, txt);

                return true;
            }
        }

        return false;
    }

    public void doSelectBlock()
    {
        GameObject selectedObj = MyUtils.getSelectedGUI();
        if (selectedObj != null) {

            MyCustValue custVal = selectedObj.GetComponent<MyCustValue>();

            if (custVal != null) {
                // num1 on each block holds the integer value of its Strategy.Type.
                Strategy.Type strategyType = (Strategy.Type)custVal.num1;

                // do top action.
                switch (strategyType) {
                    case Strategy.Type.Promotion:
                        {
                            // normal mode.
                            int promotionCost = Strategy.getPromotionCost();
                            Sprite icon = MyUtils.getSpriteFromSheet("icon_gold");
                            string strCost = promotionCost.ToString();
                            // confirmedPromotion runs only if the player accepts. Null is passed
                            // for the cancel action.
                            scene.confirmCust(Strings.S_CONFIRM_PROCESS_PROMOTION,
                                confirmedPromotion,
                                null,
                                icon, strCost);
                        }
                        break;
                // Selecting the HireEmployee block currently performs no action.
                case Strategy.Type.HireEmployee:
                    break;
                }
            } else {
                logWarning("there is no custData!");
            }
        } else {
            logWarning("there is no selected button!");
        }
    }

    private void confirmedPromotion()
    {
        int ownMoney = GameData.instance.playerData.money;
        int promotionCost = Strategy.getPromotionCost();
        // Money is checked again at confirm time, using a freshly read promotion cost.
        if (ownMoney >= promotionCost) {
            GameData.instance.decreaseMoney(promotionCost);
            TempData.instance.strategy = Strategy.getInstance(Strategy.Type.Promotion);
            // The promotion lasts 3 monster waves, and the dialog closes once it starts.
            TempData.instance.remainPromotionMonsterWaves = 3;
            scene.showPlayerInfo(true);

            SoundManager.play("promotion");
            scene.playFireworks(4);        
            hide();

            Player player = scene.getPlayer();
            player.speak(Strings.S_SPEAK_STRATEGY_PROMOTION, 1, true, 5);
        } else {
            // The not-enough-money alert is raised after a 0.03 second delay instead of directly
            // inside the confirm callback.
            MyUtils.delayProcess(0.03f, () => {
                scene.alert(Strings.S_ALERT_MONEY_IS_NOT_ENOUGH);
                SoundManager.playError();
            });
        }
    }
}
