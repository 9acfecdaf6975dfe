/*
 * Shows one monster's stats in a sliding dialog and runs two editing flows on top of it: spending
 * custom attribute points, and customizing grow stars, dream weapon, talent and skill. show()
 * keeps the live monster and a working copy, tmpMonster. The stat labels read the live monster,
 * while dream weapon, weapon familiarity, talent, skill and grow stars read the copy, so
 * customizing changes only the copy until doFinishCustomize spends gems and feedTmpMonster writes
 * the values back. Attribute points are staged in consumedAttrDic and remainAttrPts and reach the
 * monster only in doFinishEditAttr. The flags bEditingCustAttr and bCustomizing decide which panel
 * the selection background and the up/down moves act on, and updateDisplay rebuilds every label
 * and button from this state after each change.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using System;

public class MonsterInfoDialog : MyDialog {
    /// <summary>
    /// Delay in seconds that showPopupInfo passes to hidePopupInfo for the skill and talent popups.
    /// The physical resist popup uses its own fixed 3 seconds instead.
    /// </summary>
    public const float AUTO_HIDE_SKILL_DIALOG_DURATION = 7f;
    /// <summary>
    /// GameData tip-count key. updateDisplay opens the tutorial automatically only while
    /// getTipCount returns 0 for this key, and it calls increaseTipCount with 99 before opening it.
    /// </summary>
    public const string TIP_KEY = "MonsterInfoTip";

    public GameObject picture;

    public GameObject btnTutorial;
    public GameObject btnKick;
    public GameObject btnRemoveFriend;
    public GameObject btnFavorite;
    public GameObject btnPackage;
    public GameObject btnChooseModel;
    public GameObject btnResetSkill;
    public GameObject btnExtraInfo;
    public GameObject btnMagicbook;
    public GameObject btnEquipment;
    public GameObject iconStronger;
    public GameObject iconWorkingPotion;
    public GameObject workingEffectTime;
    public GameObject lblName;
    public GameObject inputerName;
    public GameObject btnDoneRename;
    public GameObject lblLevel;
    public GameObject lblSummitLevel;
    public GameObject gold;
    public GameObject attrPanel;
    public GameObject growPanel;
    public GameObject hpMpPanel;
    public GameObject attackAttrPanel;
    public GameObject DefendAttrPanel;
    public GameObject lblHpField;
    public GameObject lblHp;
    public GameObject lblMaxHp;
    public GameObject lblMpField;
    public GameObject lblMp;
    public GameObject lblMaxMp;
    public GameObject damage;
    public GameObject accuracy;
    public GameObject fireDmg;
    public GameObject iceDmg;
    public GameObject lightningDmg;
    public GameObject poisonDmg;
    public GameObject armorClass;
    public GameObject dodge;
    public GameObject fireResist;
    public GameObject iceResist;
    public GameObject lightningResist;
    public GameObject poisonResist;
    public GameObject dreamWeaponField;
    public GameObject dreamWeaponPanel;
    public GameObject dreamWeaponIcon;
    public GameObject weaponFamiliarField;
    public GameObject weaponFamiliarValue;
    public GameObject skillField;
    public GameObject skillValue;
    public GameObject talentField;
    public GameObject talentValue;
    public GameObject descContent;
    public GameObject descVal;
    public GameObject expPanel;
    public GameObject expVal;
    public GameObject expBar;
    public GameObject operationPanel;
    public GameObject adjustmentPanel;
    /// <summary>
    /// Small sub-dialog for the physical resist chance. doViewPhysicalResist toggles it, and it
    /// hides itself through the coroutine kept in autoHideDlgCoroutine.
    /// </summary>
    public MyDialog physicalResistPanel;
    /// <summary>
    /// Popup that shows the skill or talent description. showPopupInfo sizes it to its text,
    /// toggles it and auto-hides it after AUTO_HIDE_SKILL_DIALOG_DURATION.
    /// </summary>
    public MyDialog popupInfoPanel;
    public ItemListDialog chosenItemsDlg;
    public GameObject iconMagicalShield;
    public GameObject lblMagicalShieldPts;
    public GameObject btnCustAttr;
    public GameObject custAttrControlPanel;
    public GameObject btnFinishCustomize;
    public GameObject custGrowControlPanel;
    public GameObject tutorialPanel2;
    /// <summary>
    /// Image whose fill amount shows the fraction of skill cooldown still left. Its child "Remain
    /// Time" shows the rounded number of seconds.
    /// </summary>
    public GameObject skillCooldownSymbol;

    /// <summary>
    /// Increment and decrement buttons for custom attribute points. Awake wires both the release
    /// callback and the keep-pressing callback, so holding a button repeats the step.
    /// </summary>
    public MyButton btnIncrCustAttr;
    public MyButton btnDecrCustAttr;

    /// <summary>
    /// Live monster that finished edits are written to. hide() sets it to null, so handlers that
    /// read it expect the dialog to be open.
    /// </summary>
    private Monster monster;
    /// <summary>
    /// Working copy made by show() with copy(true). The customize adjustments change only this
    /// object until feedTmpMonster copies its values into monster.
    /// </summary>
    private Monster tmpMonster;
    /// <summary>
    /// Single handle shared by the physical resist and popup info auto-hide coroutines. Whichever
    /// starts last overwrites the handle, and stopping it only cancels that one.
    /// </summary>
    private IEnumerator autoHideDlgCoroutine;
    private ItemInfoDialog.Mode mode;
    /// <summary>
    /// Selected row, 0 to 3, mapped by getAttrKeyByIndex to Con, Str, Dex, Int. The up/down
    /// handlers wrap it around at both ends.
    /// </summary>
    private int selectedAttrBlockIndex;
    /// <summary>
    /// Attribute points still unspent in the current edit. It is read from
    /// monster.getCustAttrPoints() in show and on cancel, and doIncr/doDecrAttrPoint move points
    /// between it and consumedAttrDic.
    /// </summary>
    private int remainAttrPts;
    /// <summary>
    /// Grow stars released by resetTmpGrowAttr and not yet assigned. It moves in steps of 0.5, and
    /// doFinishCustomize refuses to finish while it is above zero.
    /// </summary>
    private float remainStars;
    private bool bEditingCustAttr;
    private bool bCustomizing;
    /// <summary>
    /// Maps an attribute key ("Con", "Str", "Dex", "Int") to the points added to it in the current
    /// edit. updateBasicAttrs adds these to the displayed values, and doFinishEditAttr hands the
    /// map to monster.consumeCustAttrPoints.
    /// </summary>
    private Dictionary<string, int> consumedAttrDic = new Dictionary<string, int>();


    // -------------------------------------------------
    // Awake
    // -------------------------------------------------
    protected override void Awake() {
        // Starts with every optional button, icon and tutorial panel hidden, so nothing is visible
        // until updateDisplay turns things on for the current mode.
        base.Awake();
        btnTutorial.SetActive(false);
        btnKick.SetActive(false);
        btnRemoveFriend.SetActive(false);
        btnFavorite.SetActive(false);
        btnPackage.SetActive(false);
        btnChooseModel.SetActive(false);
        btnCustAttr.SetActive(false);
        btnResetSkill.SetActive(false);
        btnFinishCustomize.SetActive(false);
        iconStronger.SetActive(false);
        iconWorkingPotion.SetActive(false);
        workingEffectTime.SetActive(false);
        iconMagicalShield.SetActive(false);
        lblMagicalShieldPts.SetActive(false);
        tutorialPanel.SetActive(false);
        tutorialPanel2.SetActive(false);
        skillCooldownSymbol.SetActive(false);

        // The callbacks are wired only when the increment button is assigned, and the decrement
        // button is used in the same block without its own check.
        if (btnIncrCustAttr != null) {
            btnIncrCustAttr.onMouseUpCB = doIncrAttrPoint;
            btnIncrCustAttr.onKeepPressingCB = doIncrAttrPoint;
            btnDecrCustAttr.onMouseUpCB = doDecrAttrPoint;
            btnDecrCustAttr.onKeepPressingCB = doDecrAttrPoint;
        }
    }
// End of Awake()


    // -------------------------------------------------
    // Update
    // -------------------------------------------------
    protected override void Update() {
        base.Update();
        // A Fire1 press steps through the tutorial. It closes the first panel and opens the
        // second, and a further press closes the second panel.
        if (Input.GetButtonDown("Fire1")) {
            if (tutorialPanel.activeInHierarchy) {
                tutorialPanel.SetActive(false);
                showTutorialPanel2();
            }
            else if (tutorialPanel2.activeInHierarchy) {
                tutorialPanel2.SetActive(false);
            }
        }

        if (Input.GetKeyUp(KeyCode.T)) {
            testing();
        }
    }
// End of Update()


    // -------------------------------------------------
    // show
    // -------------------------------------------------
    public bool show(MyScene aScene, Monster m, ItemInfoDialog.Mode aMode = ItemInfoDialog.Mode.Unknown) {
        // With no monster, the method logs a warning and returns false without opening the dialog.
        if (m == null) {
            MyUtils.logWarning("!!!!!!! there is no monster object!");
            return false;
        }

        // State is reset only when the base dialog actually opens with the slide animation.
        // Otherwise the previous monster, copy and edit state stay as they were.
        if (base.show(MyDialog.AnimationMode.Slide)) {
            monster = m;
            // The deep working copy lets customize changes be previewed and then dropped, either
            // by closing the dialog or by the next show().
            tmpMonster = m.copy(true);
            scene = aScene;
            mode = aMode;
            bEditingCustAttr = false;
            bCustomizing = false;

            // 모든 customize 관련 정보 초기화.
            consumedAttrDic.Clear();
            // Staging starts from the monster's full point pool with nothing spent and no free
            // stars.
            remainAttrPts = monster.getCustAttrPoints();
            remainStars = 0f;
            // Clears the selection background from both panels and closes both control panels.
            // Passing false also runs updateAsEditMode(false), which turns the normal buttons and
            // panels back on before updateDisplay decides the final visibility.
            hideSelectedBlockBG();
            updateAttrControlPanel(false);
            updateGrowControlPanel(false);
            
            updateDisplay();
            return true;
        }
        else {
            return true;
        }
    }
// End of show()


    // -------------------------------------------------
    // updateDisplay
    // -------------------------------------------------
    public void updateDisplay() {
        // Rebuilds every label, icon and button from monster and tmpMonster. It is called from
        // show, after finishing or cancelling an attribute edit, and after every customize
        // adjustment, and it first hides the transient exp, resist and popup panels.
        expPanel.SetActive(false);
        physicalResistPanel.gameObject.SetActive(false);
        popupInfoPanel.gameObject.SetActive(false);

        if (picture != null) {
            // Builds a fresh image at size 180, moves its child parts into picture and destroys
            // the empty wrapper. The children are collected into a list first because reparenting
            // them while enumerating imgObj.transform would change the collection being looped
            // over.
            GameObject imgObj = monster.createImageObj(180f);
            MyUtils.removeAllChildren(picture);
            List<GameObject> imgChildren = new List<GameObject>();
            foreach (Transform childTf in imgObj.transform) {
                imgChildren.Add(childTf.gameObject);
            }
            foreach (GameObject imgPartObj in imgChildren) {
                imgPartObj.transform.SetParent(picture.transform);
                imgPartObj.transform.localPosition = Vector2.zero;
                imgPartObj.transform.localScale = Vector2.one;
            }
            Destroy(imgObj);
        }

        // Every mode-dependent button is hidden here, and the mode branch at the end of this
        // method turns on only the ones that apply.
        btnTutorial.SetActive(false);
        btnKick.SetActive(false);
        btnRemoveFriend.SetActive(false);
        btnFavorite.SetActive(false);
        btnPackage.SetActive(false);
        btnChooseModel.SetActive(false);
        btnCustAttr.SetActive(false);
        btnResetSkill.SetActive(false);
        btnFinishCustomize.SetActive(false);
        operationPanel.SetActive(false);
        adjustmentPanel.SetActive(false);

        attrPanel.SetActive(true);
        growPanel.SetActive(false);

        // The equipment button's image is highlighted in exactly the four modes that
        // isForOperating checks, and its material is reset in every other mode.
        Transform eqImgTf = btnEquipment.transform.Find("Image");
        if (eqImgTf != null) {
            if (mode == ItemInfoDialog.Mode.Enchant || 
                mode == ItemInfoDialog.Mode.Upgrade || 
                mode == ItemInfoDialog.Mode.GeneralRepair || 
                mode == ItemInfoDialog.Mode.AdvanceRepair) {
                MyUtils.shineObject(eqImgTf.gameObject);
            }
            else {
                MyUtils.resetMaterial(eqImgTf.gameObject);
            }
        }

        if (monster.isStronger()) {
            iconStronger.SetActive(true);
            // A super monster gets the super icon. Any other stronger monster gets the stronger
            // icon.
            Sprite spr = monster.isSuper() ? Monster.getSuperIconSprite() : Monster.getStrongerIconSprite();
            MyUtils.changeSprite(iconStronger, spr);
        }
        else {
            iconStronger.SetActive(false);
        }

        Potion wp = monster.workingPotion;
        // The potion icon and its remaining time appear only while the working potion's effect
        // time is above zero.
        if (wp != null && wp.getEffectRemainTime() > 0f) {
            int remainTime = wp.getEffectRemainTime();
            Sprite potionSpr = MyUtils.getSpriteFromSheet(wp.getSpriteFilename(), "items_atlas");
            MyUtils.changeSprite(iconWorkingPotion, potionSpr);
            MyUtils.changeText(workingEffectTime, remainTime.ToString());
            iconWorkingPotion.SetActive(true);
            workingEffectTime.SetActive(true);
        }
        else {
            iconWorkingPotion.SetActive(false);
            workingEffectTime.SetActive(false);
        }

        if (monster.currMagicalShieldPts > 0) {
            iconMagicalShield.SetActive(true);
            lblMagicalShieldPts.SetActive(true);
            MyUtils.changeText(lblMagicalShieldPts, monster.currMagicalShieldPts.ToString());
        }
        else {
            iconMagicalShield.SetActive(false);
            lblMagicalShieldPts.SetActive(false);
        }
// name
        showDisplayName();

// Level
        MyUtils.changeText(lblLevel, MyUtils.getString("S_LEVEL") + " " + monster.level);

        // The summit level appears in parentheses after the level label, placed 3 units to its
        // right, and only when it is above zero.
        if (monster.summitLv > 0) {
            MyUtils.changeText(lblSummitLevel, "(" + monster.summitLv + ")");
            lblSummitLevel.SetActive(true);
            MyUtils.repositionFieldAndValueLabel(lblLevel, lblSummitLevel, 3f, false);
        }
        else {
            lblSummitLevel.SetActive(false);
        }

        MyUtils.changeText(gold, monster.money.ToString());

// Attributes
        updateBasicAttrs();

// Attributes to grow
        growPanel.SetActive(true);
        // growPanel is switched on while its stars are rebuilt and off again afterwards, leaving
        // it hidden by default. doViewGrowRate or showCustomizeUI show it later.
        updateGrowStars();
        growPanel.SetActive(false);

//------------------------------
// HP
        MyUtils.changeText(lblHpField, MyUtils.getString("S_HP") + ":");        
        MyUtils.changeText(lblHp, monster.hp.ToString());
        MyUtils.changeText(lblMaxHp, "/" + monster.maxHp);

        // The "/max" label is placed right after the HP text. The width used is capped at the
        // label's boundary, so a text 60 wide inside a 50-wide box puts the max label at x + 50.
        float hpActualWidth = MyUtils.getActualWidth(lblHp);
        float hpBoundaryWidth = MyUtils.getBoundarySize(lblHp).x;
        if (hpActualWidth > hpBoundaryWidth) {
            hpActualWidth = hpBoundaryWidth;
        }
        Vector3 maxHpPos = lblMaxHp.transform.localPosition;
        maxHpPos.x = lblHp.transform.localPosition.x + hpActualWidth;
        lblMaxHp.transform.localPosition = maxHpPos;

//------------------------------
// MP
        MyUtils.changeText(lblMpField, MyUtils.getString("S_MP") + ":");        
        MyUtils.changeText(lblMp, monster.mp.ToString());
        MyUtils.changeText(lblMaxMp, "/" + monster.maxMp);

        // Same layout rule as HP: the max MP label follows the MP text, capped at the MP label's
        // boundary width.
        float mpActualWidth = MyUtils.getActualWidth(lblMp);
        float mpBoundaryWidth = MyUtils.getBoundarySize(lblMp).x;
        if (mpActualWidth > mpBoundaryWidth) {
            mpActualWidth = mpBoundaryWidth;
        }
        Vector3 maxMpPos = lblMaxMp.transform.localPosition;
        maxMpPos.x = lblMp.transform.localPosition.x + mpActualWidth;
        lblMaxMp.transform.localPosition = maxMpPos;

//------------------------------
        string valueStr = monster.getActualMinDamage() + " ~ " + monster.getActualMaxDamage();
        MyUtils.changeText(damage, valueStr);

        valueStr = MyUtils.getPercentageValueStr(monster.getActualAccuracy());
        MyUtils.changeText(accuracy, valueStr);

//------------------------------
        MyUtils.changeText(fireDmg, monster.fireDmg.ToString());
        MyUtils.changeText(iceDmg, monster.iceDmg.ToString());
        MyUtils.changeText(lightningDmg, monster.lightningDmg.ToString());
        MyUtils.changeText(poisonDmg, monster.poisonDmg.ToString());

//------------------------------
        MyUtils.changeText(armorClass, monster.getActualAC().ToString());

        valueStr = MyUtils.getPercentageValueStr(monster.getActualDodge());
        MyUtils.changeText(dodge, valueStr);

//------------------------------
        int resist = 0;
        // Each elemental resistance is capped at 950 for display only. A value of 1200 is
        // formatted as 950, and the monster's value is left untouched.
        resist = monster.getActualFireResist();
        if (resist > 950) {
            resist = 950;
        }
        valueStr = MyUtils.getPercentageValueStr(resist);
        MyUtils.changeText(fireResist, valueStr);

        resist = monster.getActualIceResist();
        if (resist > 950) {
            resist = 950;
        }
        valueStr = MyUtils.getPercentageValueStr(resist);
        MyUtils.changeText(iceResist, valueStr);

        resist = monster.getActualLightningResist();
        if (resist > 950) {
            resist = 950;
        }
        valueStr = MyUtils.getPercentageValueStr(resist);
        MyUtils.changeText(lightningResist, valueStr);

        resist = monster.getActualPoisonResist();
        if (resist > 950) {
            resist = 950;
        }
        valueStr = MyUtils.getPercentageValueStr(resist);
        MyUtils.changeText(poisonResist, valueStr);

//------------------------------
        MyUtils.changeText(dreamWeaponField, MyUtils.getString("S_DREAM_WEAPON") + ": ");
        
        // The dream weapon icon uses the level-1 sprite of tmpMonster's weapon type. The panel is
        // hidden when no sprite is found, and otherwise it sits 40 units right of the field text.
        int dreamWeaponType = (int)tmpMonster.dreamWeapon;
        string dreamWeaponSprFilename = Weapon.getSpriteFilenameByTypeAndLevel((Weapon.Type)dreamWeaponType, 1);
        Sprite dreamWeaponSpr = MyUtils.getSpriteFromSheet(dreamWeaponSprFilename, "items_atlas");
        if (dreamWeaponSpr != null) {
            MyUtils.changeSprite(dreamWeaponIcon, dreamWeaponSpr);
            dreamWeaponPanel.SetActive(true);
        }
        else {
            dreamWeaponPanel.SetActive(false);   
        }

        float lblWidth = MyUtils.getActualWidth(dreamWeaponField);
        dreamWeaponPanel.transform.localPosition = new Vector2(lblWidth + 40f, dreamWeaponPanel.transform.localPosition.y);

//------------------------------
        MyUtils.changeText(weaponFamiliarField, MyUtils.getString("S_WEAPON_FAMILIAR") + ":");
        
        // The familiarity factor is shown as a truncated percent, so 1.256 becomes 125%.
        // getWeaponFamiliarLevelText returns both the level text and its color through the out
        // parameter.
        Monster.WeaponFamiliarLevel wepFamiliarLv = tmpMonster.getEquippedWeaponFamiliarLevel();
        float wepFamiliarFactor = tmpMonster.getEquippedWeaponFamiliarFactor();
        int wepFamiliarPercent = (int)(wepFamiliarFactor * 100f);
        Color wepFamiliarColor = MyColor.white;
        valueStr = Monster.getWeaponFamiliarLevelText(wepFamiliarLv, out wepFamiliarColor);
        valueStr += " (" + wepFamiliarPercent + "%)";

        MyUtils.changeText(weaponFamiliarValue, valueStr);
        MyUtils.setColor(weaponFamiliarValue, wepFamiliarColor);

        // Value labels sit 30 units after the field text, with the width capped at the field's
        // boundary. The talent and skill rows below use the same rule.
        float weaponFamiliarBoundaryWidth = MyUtils.getBoundarySize(weaponFamiliarField).x;
        float weaponFamiliarActualWidth = MyUtils.getActualWidth(weaponFamiliarField);
        if (weaponFamiliarActualWidth > weaponFamiliarBoundaryWidth) {
            weaponFamiliarActualWidth = weaponFamiliarBoundaryWidth;
        }
        weaponFamiliarValue.transform.localPosition = new Vector2(weaponFamiliarActualWidth + 30f, weaponFamiliarValue.transform.localPosition.y);

//------------------------------
        MyUtils.changeText(talentField, MyUtils.getString("S_TALENT") + ":");
        if (tmpMonster.talent != null) {
            MyUtils.changeText(talentValue, tmpMonster.talent.getName());
        }
        else {
            MyUtils.changeText(talentValue, MyUtils.getString("S_NONE"));
        }

        float talentBoundaryWidth = MyUtils.getBoundarySize(talentField).x;
        float talentActualWidth = MyUtils.getActualWidth(talentField);
        if (talentActualWidth > talentBoundaryWidth) {
            talentActualWidth = talentBoundaryWidth;
        }
        talentValue.transform.localPosition = new Vector2(talentActualWidth + 30f, talentValue.transform.localPosition.y);

//------------------------------
        MyUtils.changeText(skillField, MyUtils.getString("S_SKILL") + ":");
        if (tmpMonster.skill != null) {
            MyUtils.changeText(skillValue, tmpMonster.skill.getName());
        }
        else {
            MyUtils.changeText(skillValue, MyUtils.getString("S_NONE"));
        }

        float skillBoundaryWidth = MyUtils.getBoundarySize(skillField).x;
        float skillActualWidth = MyUtils.getActualWidth(skillField);
        if (skillActualWidth > skillBoundaryWidth) {
            skillActualWidth = skillBoundaryWidth;
        }
        skillValue.transform.localPosition = new Vector2(skillActualWidth + 30f, skillValue.transform.localPosition.y);

        // The skill name's width is capped the same way, so the cooldown symbol, placed 5 units
        // after it, stays near the box.
        float skillValueBoundaryWidth = MyUtils.getBoundarySize(skillValue).x;
        float skillValueWidth = MyUtils.getActualWidth(skillValue);
        if (skillValueWidth > skillValueBoundaryWidth) {
            skillValueWidth = skillValueBoundaryWidth;
        }

        // The cooldown comes from the live monster's skill, while the name above comes from
        // tmpMonster's skill. For example, 12 of 30 seconds left gives fill 0.4 and the text "12";
        // RoundToInt turns 11.6 into "12".
        if (monster.skill != null && monster.skill.remainCooldown > 0f) {
            Vector3 cooldownSymbolPos = skillCooldownSymbol.transform.localPosition;
            cooldownSymbolPos.x = skillValue.transform.localPosition.x + skillValueWidth + 5f;
            skillCooldownSymbol.transform.localPosition = cooldownSymbolPos;
            skillCooldownSymbol.SetActive(true);

            float remainCooldownFillAmount = monster.skill.remainCooldown / monster.skill.cooldown;
            MyUtils.setImageFillAmount(skillCooldownSymbol, remainCooldownFillAmount);

            Transform cooldownTimeTf = skillCooldownSymbol.transform.Find("Remain Time");
            string remainTime = Mathf.RoundToInt(monster.skill.remainCooldown).ToString();
            MyUtils.changeText(cooldownTimeTf, remainTime);
        }
        else {
            skillCooldownSymbol.SetActive(false);
        }

//------------------------------
        string descStr = "";
        // Move speed is always listed. Fields with the r_ prefix are listed only above 10 and
        // formatted with one decimal, and other fields only above zero. Every line ends with a
        // newline.
        descStr += MyUtils.getString("S_ATTR_MOVE_SPEED") + ": " + (monster.getActualMoveSpeedFactor() * 100f).ToString("F0") + "%\n";
        if (monster.r_attackSpeed > 10) {
            descStr += MyUtils.getString("S_ATTACK_SPEED") + ": " + (monster.getActualAttackSpeedFactor() * 100f).ToString("F0") + "%\n";
        }
        if (monster.attackRange > 0) {
            descStr += MyUtils.getString("S_ATTACK_RANGE") + ": " + monster.attackRange + "\n";
        }
        if (monster.maxAttackNumber > 1) {
            descStr += MyUtils.getString("S_MULTI_ATTACK", monster.maxAttackNumber) + "\n";
        }
        if (monster.getActualCriticalChance() > 10) {
            descStr += MyUtils.getString("S_ATTR_CRITICAL_HIT_CHANCE") + ": " + MyUtils.getPercentageValueStr(monster.getActualCriticalChance(), 1) + "\n";
        }
        if (monster.r_stunChance > 10) {
            descStr += MyUtils.getString("S_ATTR_STUN_CHANCE") + ": " + MyUtils.getPercentageValueStr(monster.r_stunChance, 1) + "\n";
        }
        if (monster.r_stunResist > 0) {
            descStr += MyUtils.getString("S_ATTR_STUN_RESIST_CHANCE") + ": " + MyUtils.getPercentageValueStr(monster.r_stunResist, 1) + "\n";
        }
        if (monster.r_fearChance > 10) {
            descStr += MyUtils.getString("S_ATTR_FEAR_CHANCE") + ": " + MyUtils.getPercentageValueStr(monster.r_fearChance, 1) + "\n";
        }
        if (monster.r_extraExp > 10) {
            descStr += MyUtils.getString("S_ATTR_EXTRA_EXP") + ": " + MyUtils.getPercentageValueStr(monster.r_extraExp, 1) + "\n";
        }
        if (monster.getActualRegenHp() > 0) {
            descStr += MyUtils.getString("S_ATTR_REGEN_HP") + ": " + monster.getActualRegenHp() + "\n";
        }
        if (monster.getActualRegenMp() > 0) {
            descStr += MyUtils.getString("S_ATTR_REGEN_MP") + ": " + monster.getActualRegenMp() + "\n";
        }

        // Adds the lifesteal, absorb, armor-break, effect and reflection lines using the same
        // threshold rules.
        descStr = appendAdditionalAttrDesc(descStr);

        // Removes the final newline. Because the move speed line is always present, the string is
        // never shorter than this check allows.
        if (descStr.Length > 1) {
            descStr = descStr.Substring(0, descStr.Length - 1);
        }
        MyUtils.changeText(descVal, descStr);
        // Resizes the description and its scroll content to the new text height.
        adjustContentHeight();

        int tipCount = GameData.instance.getTipCount(TIP_KEY);
        // The tip counter is raised before the tutorial opens.
        if (tipCount == 0) {
            GameData.instance.increaseTipCount(TIP_KEY, 99);
            showTutorialPanel();
        }

        // Mode-specific controls. Reincarnation offers a highlighted reset-skill button.
        // CustomizeMonster re-enters the customize UI on every updateDisplay, which plays the
        // click sound and resets the selection to Con each time. Viewing from the friend list
        // offers removing the friend.
        if (mode == ItemInfoDialog.Mode.Reincarnation) {
            btnResetSkill.SetActive(true);
            MyUtils.shineObject(btnResetSkill);
        }
        else if (mode == ItemInfoDialog.Mode.CustomizeMonster) {
            showCustomizeUI();
        }
        else if (mode == ItemInfoDialog.Mode.ViewFromFriendList) {
            btnRemoveFriend.SetActive(true);
            btnTutorial.SetActive(true);
            operationPanel.SetActive(true);
        }
        else {
            // In the default modes, operations are offered only while no edit is in progress, and
            // never for the player. Favorite appears only in GameScene for customers, kick and
            // model choice only when viewing from the list, and the package button only when items
            // are chosen.
            if (!isEditing()) {
                btnTutorial.SetActive(true);
                if (!monster.isPlayer()) {
                    operationPanel.SetActive(true);
                }
                if (GameScene.instance != null && monster.bCustomer) {
                    updateFavoriteIconColor();
                    btnFavorite.SetActive(true);

                    if (mode == ItemInfoDialog.Mode.ViewFromList) {
                        btnKick.SetActive(true);
                        btnChooseModel.SetActive(true);
                    }
                }
                btnPackage.SetActive(monster.chosenItems.Count > 0);
            }
            // In GameScene the custom attribute button shows the remaining point count. It is
            // turned on only when points remain and the attribute control panel is not already
            // open.
            if (GameScene.instance != null) {
                Transform text = btnCustAttr.transform.Find("Text");
                MyUtils.changeText(text, remainAttrPts.ToString());
                if (remainAttrPts > 0 && !custAttrControlPanel.activeInHierarchy) {
                    btnCustAttr.SetActive(true);
                }
            }
        }
    }
// End of updateDisplay()


    //-------------------------------------------------
    private void updateBasicAttrs() {
        // Each shown value is the base stat plus the points staged in consumedAttrDic, drawn green
        // when anything is staged. For example, Con 12 with 3 staged shows 15 in green.
        int dif = consumedAttrDic.ContainsKey("Con") ? consumedAttrDic["Con"] : 0;
        int val = monster.con + dif;
        initAttrFieldAndValue(attrPanel, "Con", "S_CON", (float)val, false, dif > 0);

        dif = consumedAttrDic.ContainsKey("Str") ? consumedAttrDic["Str"] : 0;
        val = monster.str + dif;
        initAttrFieldAndValue(attrPanel, "Str", "S_STR", (float)val, false, dif > 0);

        dif = consumedAttrDic.ContainsKey("Dex") ? consumedAttrDic["Dex"] : 0;
        val = monster.dex + dif;
        initAttrFieldAndValue(attrPanel, "Dex", "S_DEX", (float)val, false, dif > 0);

        dif = consumedAttrDic.ContainsKey("Int") ? consumedAttrDic["Int"] : 0;
        val = monster.inte + dif;
        initAttrFieldAndValue(attrPanel, "Int", "S_INT", (float)val, false, dif > 0);
    }
// End of updateBasicAttrs()


    //-------------------------------------------------
    private void updateGrowStars() {
        // The grow rows are drawn as stars from the working copy, so unsaved customize changes
        // appear right away.
        initAttrFieldAndValue(growPanel, "Con", "S_CON", tmpMonster.growCon, true);
        initAttrFieldAndValue(growPanel, "Str", "S_STR", tmpMonster.growStr, true);
        initAttrFieldAndValue(growPanel, "Dex", "S_DEX", tmpMonster.growDex, true);
        initAttrFieldAndValue(growPanel, "Int", "S_INT", tmpMonster.growInte, true);
    }
// End of updateGrowStars()


    //-------------------------------------------------
    private string appendAdditionalAttrDesc(string descStr) {
        // Adds lines to descStr following the same thresholds as updateDisplay: plain fields when
        // above zero, and r_ ratio fields only when above 10.
        if (monster.lifeSteal > 0) {
            descStr += MyUtils.getString("S_ATTR_LIFE_STEAL") + ": " + monster.lifeSteal + "\n";
        }
        if (monster.absorbMp > 0) {
            descStr += MyUtils.getString("S_ATTR_ABSORB_MP") + ": " + monster.absorbMp + "\n";
        }
        if (monster.absorbCon > 0) {
            descStr += MyUtils.getString("S_ATTR_ABSORB_CON") + ": " + monster.absorbCon + "\n";
        }
        if (monster.absorbStr > 0) {
            descStr += MyUtils.getString("S_ATTR_ABSORB_STR") + ": " + monster.absorbStr + "\n";
        }
        if (monster.absorbDex > 0) {
            descStr += MyUtils.getString("S_ATTR_ABSORB_DEX") + ": " + monster.absorbDex + "\n";
        }
        if (monster.absorbInt > 0) {
            descStr += MyUtils.getString("S_ATTR_ABSORB_INT") + ": " + monster.absorbInt + "\n";
        }
        if (monster.breakArmorPts > 0) {
            descStr += MyUtils.getString("S_ATTR_BREAK_ARMOR") + ": " + monster.breakArmorPts + "\n";
        }
        if (monster.r_slowEffect > 10) {
            descStr += MyUtils.getString("S_ATTR_SLOW") + ": " + MyUtils.getPercentageValueStr(monster.r_slowEffect, 1) + "\n";
        }
        if (monster.r_curseEffect > 10) {
            descStr += MyUtils.getString("S_ATTR_CURSE") + ": " + MyUtils.getPercentageValueStr(monster.r_curseEffect, 1) + "\n";
        }
        if (monster.r_knockbackChance > 10) {
            descStr += MyUtils.getString("S_ATTR_KNOCKBACK") + ": " + MyUtils.getPercentageValueStr(monster.r_knockbackChance, 1) + "\n";
        }
        if (monster.magicalShieldPts > 0) {
            descStr += MyUtils.getString("S_ATTR_MAGICAL_SHIELD") + ": " + monster.magicalShieldPts + "\n";
        }
        if (monster.r_physicalDmgReflection > 10) {
            descStr += MyUtils.getString("S_ATTR_PHYSICAL_DAMAGE_REFLECTION") + ": " + MyUtils.getPercentageValueStr(monster.r_physicalDmgReflection, 1) + "\n";
        }
        if (monster.r_magicDmgReflection > 10) {
            descStr += MyUtils.getString("S_ATTR_MAGICAL_DAMAGE_REFLECTION") + ": " + MyUtils.getPercentageValueStr(monster.r_magicDmgReflection, 1) + "\n";
        }
        return descStr;
    }
// End of appendAdditionalAttrDesc()


    //-------------------------------------------------
    public bool isEditing() {
        // True during either an attribute edit or a customize session. updateDisplay hides the
        // normal operation buttons while it is true.
        return bEditingCustAttr || bCustomizing;
    }
    //-------------------------------------------------
    public bool isForOperating() {
        // The equipment-action modes. doClose uses this to tell the monster's sprite that the
        // action ended.
        return mode == ItemInfoDialog.Mode.Enchant
            || mode == ItemInfoDialog.Mode.Upgrade
            || mode == ItemInfoDialog.Mode.GeneralRepair
            || mode == ItemInfoDialog.Mode.AdvanceRepair;
    }
    //-------------------------------------------------
    private void updateFavoriteIconColor() {
        // Favorite shows as red, and non-favorite as grey, on the button's "Image" child.
        GameObject btnFavoriteImgObj = btnFavorite.transform.Find("Image").gameObject;
        if (monster.bFavorite) {
            MyUtils.setColor(btnFavoriteImgObj, new Color32(255, 68, 68, 255));
        }
        else {
            MyUtils.setColor(btnFavoriteImgObj, new Color32(90, 90, 90, 255));
        }
    }
// End of updateFavoriteIconColor()


    //-------------------------------------------------
    public override void showTutorialPanel() {
        // Turns the package button on even when no items are chosen. showTutorialPanel2 later
        // resets it from chosenItems. Each child's text is replaced by getString of its current
        // text, its height becomes the text height + 10, and its width shrinks to the text width +
        // 10 only when the text fits on one line (height not above the font size).
        tutorialPanel.SetActive(true);

        if (!btnPackage.activeInHierarchy) {
            btnPackage.SetActive(true);
        }

        foreach (Transform buttonTf in tutorialPanel.transform) {
            RectTransform rTf = buttonTf.GetComponent<RectTransform>();
            float height = buttonTf.GetHeight();
            float textActualTextHeight = 0f;
            float textActualTextWidth = 0f;
            float textFontSize = 0f;

            Transform textTf = buttonTf.Find("Text");
            if (textTf != null) {
                Text txt = textTf.GetComponent<Text>();
                if (txt != null) {
                    string oriStr = txt.text;
                    string str = MyUtils.getString(oriStr);
                    txt.text = str;
                    textActualTextHeight = MyUtils.getActualHeight(textTf.gameObject);
                    textActualTextWidth = MyUtils.getActualWidth(textTf.gameObject);
                    textFontSize = txt.fontSize;
                }
            }

            height = textActualTextHeight + 10f;
            buttonTf.SetHeight(height);
            if (textActualTextHeight <= textFontSize) {
                float currWidth = textActualTextWidth + 10f;
                buttonTf.SetWidth(currWidth);
            }
        }
    }
// End of showTutorialPanel()


    //-------------------------------------------------
    public void showTutorialPanel2() {
        // Applies the same text lookup and height fitting as the first tutorial panel, without the
        // width adjustment.
        tutorialPanel2.SetActive(true);
        btnPackage.SetActive(monster.chosenItems.Count > 0);
        foreach (Transform buttonTf in tutorialPanel2.transform) {
            float height = buttonTf.GetHeight();
            float textActualTextHeight = 0f;

            Transform textTf = buttonTf.Find("Text");
            if (textTf != null) {
                Text txt = textTf.GetComponent<Text>();
                if (txt != null) {
                    string oriStr = txt.text;
                    string str = MyUtils.getString(oriStr);
                    txt.text = str;
                    textActualTextHeight = MyUtils.getActualHeight(textTf.gameObject);
                }
            }

            height = textActualTextHeight + 10f;
            buttonTf.SetHeight(height);
        }
    }
// End of showTutorialPanel2()


    //-------------------------------------------------
    // Attribute bar를 보여주는 함수.
    //-------------------------------------------------
    private void initAttrFieldAndValue(GameObject motherPanel, string key, string fieldText, float value, bool bShowGrowStars, bool bHighlighted = false) {
        // Expects motherPanel to have a child named "<key> Block" holding "Field" and either
        // "Stars Panel" or "Value". A missing child makes the Find/gameObject chain throw.
        Transform blockTf = motherPanel.transform.Find(key + " Block");
        GameObject fieldObj = blockTf.transform.Find("Field").gameObject;
        MyUtils.changeText(fieldObj, MyUtils.getString(fieldText) + ":");
        if (GameManager.isAsiaLanguage()) {
            // For Asia languages the field label is forced back to unscaled size.
            fieldObj.transform.localScale = new Vector2(1f, 1f);
        }

        // Grow rows draw stars, and basic rows draw the number, tinted bright green when
        // highlighted and in the normal text color otherwise.
        if (bShowGrowStars) {
            GameObject starPanel = blockTf.transform.Find("Stars Panel").gameObject;
            initAttrStars(starPanel, value);
            MyUtils.repositionFieldAndValueLabel(fieldObj, starPanel, 5f, false);
        }
        else {
            GameObject valObj = blockTf.transform.Find("Value").gameObject;
            MyUtils.changeText(valObj, value.ToString());
            MyUtils.repositionFieldAndValueLabel(fieldObj, valObj, 5f, false);

            Color color = MyColor.textColor;
            if (bHighlighted) {
                color = new Color32(0, 255, 45, 255);
            }
            MyUtils.setColor(valObj, color);
        }
    }
// End of initAttrFieldAndValue()


    //-------------------------------------------------
    public override bool hide(bool bPlaySoundEffect) {
        // Forwards to the main hide with the default animation mode.
        return hide(MyDialog.AnimationMode.Unknown, bPlaySoundEffect);
    }
    //-------------------------------------------------
    public override bool hide(MyDialog.AnimationMode mode = MyDialog.AnimationMode.Unknown, bool bPlaySoundEffect = true) {
        // 이 함수를 pre-override하지 않으면, show버튼을 누르자마자
        // 다이얼로그가 나타났다가 없어지는 버그 발생.
        if (base.hide(mode, bPlaySoundEffect)) {
            // After a successful hide the monster reference is dropped and the chosen items
            // sub-dialog is closed too.
            monster = null;
            chosenItemsDlg.hide();
            return true;
        }
        return false;
    }
// End of hide()


    //-------------------------------------------------
    public void doSwitchFavorite() {
        // Ignored while the pointer is dragging. Only customers can be marked as favorite, and any
        // other monster gets a growl and an error sound.
        if (isActuallyDragging()) {
            return;
        }

        if (monster.bCustomer) {
            monster.bFavorite = !monster.bFavorite;
            updateFavoriteIconColor();
        }
        else {
            scene.growl("S_GROWL_MONSTER_IS_NOT_CUSTOMER");
            SoundManager.play("error", 0f, false);
        }

        // In GameScene the monster list is refreshed so that it reflects the favorite change.
        if (scene == GameScene.instance) {
            bool bNoticeNewMonster = GameScene.instance.monsterListDlg.isVisible();
            GameScene.instance.updateMonsterListDialogDisplay(bNoticeNewMonster);
        }
    }
// End of doSwitchFavorite()


    //-------------------------------------------------
    public void doShowChosenItems() {
        // Works only in GameScene. It toggles the chosen items dialog and, when closing it, also
        // hides any item info opened from it.
        if (GameScene.instance == null) {
            return;
        }

        if (chosenItemsDlg.isVisible()) {
            chosenItemsDlg.hide();
            if (GameScene.instance != null) {
                GameScene.instance.hideItemInfo();
            }
        }
        else {
            if (monster.chosenItems.Count > 0) {
                chosenItemsDlg.show("", monster.chosenItems, ItemInfoDialog.Mode.CustomerPicked);
            }
            else {
                log("there is no chosen item.");
            }
        }
    }
// End of doShowChosenItems()


    //-------------------------------------------------
    private void initAttrStars(GameObject panel, float number) {
        // Star size is 24, and the number label uses font size 24 + 6 = 30. A fractional part adds
        // one half star at the end: 2.5 gives two full stars and one half, 4.0 gives four full
        // stars, and 0 draws nothing.
        float height = 24;
        int fontSize = (int)height + 6;

        MyUtils.removeAllChildren(panel);

        int starCount = (int)number;
        bool bShowHalf = false;
        float remnant = number - starCount;
        if (remnant > 0) {
            starCount++;
            bShowHalf = true;
        }
        // Up to four icons are laid out at x = -2 + i * 25. Anything above four, such as 4.5
        // (which rounds up to 5 icons), is shown as the text "4.5" followed by a single star.
        if (starCount <= 4) {
            for (int i = 0; i < starCount; i++) {
                string sprName = "icon_star";
                if (i == starCount - 1 && bShowHalf) {
                    sprName = "icon_star_half";
                }
                GameObject star = MyUtils.createImageGameObject(sprName);
                star.name = "star icon";
                star.transform.SetParent(panel.transform);
                star.transform.localScale = new Vector2(1f, 1f);

                RectTransform rTf = star.GetComponent<RectTransform>();
                rTf.pivot = new Vector2(0f, 1f);
                rTf.sizeDelta = new Vector2(height, height);
                rTf.anchorMin = new Vector2(0f, 1f);
                rTf.anchorMax = new Vector2(0f, 1f);
                rTf.localPosition = new Vector2(-2 + i * (height + 1), -4);
            }
        }
        else {
            Color32 yellowOrange = new Color32(255, 224, 16, 255);
            GameObject numText = MyUtils.createUITextObject(number.ToString("F1"), yellowOrange, fontSize);
            numText.transform.SetParent(panel.transform);
            numText.transform.localScale = new Vector2(1f, 1f);

            RectTransform rTf = numText.GetComponent<RectTransform>();
            rTf.pivot = new Vector2(0f, 1f);
            rTf.sizeDelta = new Vector2(200, fontSize);
            rTf.anchorMin = new Vector2(0f, 1f);
            rTf.anchorMax = new Vector2(0f, 1f);
            rTf.localPosition = new Vector2(0, -4);
            
            float numWidth = MyUtils.getActualWidth(numText);
            string sprName = "icon_star";
            GameObject star = MyUtils.createImageGameObject(sprName);
            star.name = "star icon";
            star.transform.SetParent(panel.transform);
            star.transform.localScale = new Vector2(1f, 1f);

            rTf = star.GetComponent<RectTransform>();
            rTf.pivot = new Vector2(0f, 1f);
            rTf.sizeDelta = new Vector2(height, height);
            rTf.anchorMin = new Vector2(0f, 1f);
            rTf.anchorMax = new Vector2(0f, 1f);
            rTf.localPosition = new Vector2(numWidth, -4);
        }
    }
// End of initAttrStars()


    //-------------------------------------------------
    public void doViewGrowRate() {
        // The grow rates can be peeked at only while the attribute control panel is closed, and
        // they stay visible while customizing.
        if (!custAttrControlPanel.activeInHierarchy) {
            growPanel.SetActive(true);
        }
    }
// End of doViewGrowRate()


    //-------------------------------------------------
    public void doHideGrowRate() {
        if (!bCustomizing) {
            growPanel.SetActive(false);
        }
    }
// End of doHideGrowRate()


    //-------------------------------------------------
    public void doHideExpPanel() {
        expPanel.SetActive(false);
    }
// End of doHideExpPanel()


    //-------------------------------------------------
    public void doViewExp() {
        // Toggles the exp panel. The bar fill is (exp - req(level)) / (req(level + 1) -
        // req(level)); with requirements 100 and 250 and exp 160 this is 0.4 of the full bar
        // width.
        if (expPanel.activeInHierarchy) {
            expPanel.SetActive(false);
        }
        else {

            int tmp = monster.exp;
            MyUtils.changeText(expVal, tmp.ToString());
            int currLvExp = Monster.calculateReqExp(monster.level);
            int nextLvExp = Monster.calculateReqExp(monster.level + 1);
            float ratio = (float)(tmp - currLvExp) / (float)(nextLvExp - currLvExp);
            Vector2 val = expBar.GetSize();
            val.x *= ratio;
            Transform valueBarTf = expBar.transform.Find("Value Bar");
            valueBarTf.SetSize(val);
            expPanel.SetActive(true);
        }
    }
// End of doViewExp()


    // -------------------------------------------------
    public void doViewPhysicalResist() {
        // Toggles the physical resist popup. Closing it cancels the pending auto-hide. Opening it
        // computes the chance from the actual AC, sizes the panel to the text + 30, and hides it
        // after 3 seconds.
        if (physicalResistPanel.isVisible()) {
            if (autoHideDlgCoroutine != null) {
                StopCoroutine(autoHideDlgCoroutine);
                autoHideDlgCoroutine = null;
            }
            physicalResistPanel.hide();
        }
        else {

            physicalResistPanel.gameObject.SetActive(true);

            int chance = Monster.calculatePhysicalResist(monster.getActualAC());
            GameObject lblObj = physicalResistPanel.transform.Find("Text").gameObject;
            string textStr = MyUtils.getString("S_PHYSICAL_RESIST") + ": " + MyUtils.getPercentageValueStr(chance);
            MyUtils.changeText(lblObj, textStr);
            float lblActualWidth = MyUtils.getActualWidth(lblObj);
            physicalResistPanel.SetWidth(lblActualWidth + 30f);

            physicalResistPanel.show(MyDialog.AnimationMode.Slide);
            autoHideDlgCoroutine = hidePhysicalResist(3f);
            StartCoroutine(autoHideDlgCoroutine);
        }
    }
// End of doViewPhysicalResist()


    //-------------------------------------------------
    public IEnumerator hidePhysicalResist(float delay = 0f) {
        // Waits the given delay and then hides the panel. The caller keeps the enumerator so that
        // it can stop it early.
        yield return new WaitForSeconds(delay);
        physicalResistPanel.hide();
    }
// End of hidePhysicalResist()


    //-------------------------------------------------
    public void doViewSkillInfo() {
        // The title and color follow the skill kind: special, then active, then passive. The popup
        // is anchored at the skill value label.
        if (tmpMonster.skill != null) {
            string skillDesc = tmpMonster.skill.getDesc();
            string titleStr = null;
            Color titleColor = MyColor.transparent;
            if (tmpMonster.skill.isSpecial()) {
                titleStr = "[" + MyUtils.getString("S_SKILL_SPECIAL") + "]";
                titleColor = new Color32(201, 53, 160, 255);
            }
            else if (tmpMonster.skill.isActive()) {
                titleStr = "[" + MyUtils.getString("S_SKILL_ACTIVE") + "]";
                titleColor = new Color32(13, 76, 150, 255);
            }
            else {
                titleStr = "[" + MyUtils.getString("S_SKILL_PASSIVE") + "]";
                titleColor = new Color32(184, 88, 26, 255);
            }
            Vector2 pos = skillValue.transform.localPosition;
            showPopupInfo(pos, titleStr, titleColor, skillDesc, MyColor.textColorDark);
        }
        else {
            logWarning("there is no skill existed.");
        }
    }
// End of doViewSkillInfo()


    //-------------------------------------------------
    public void doViewTalentInfo() {
        // The talent popup has no title line and is anchored at the talent value label.
        if (tmpMonster.talent != null) {
            string talentDesc = tmpMonster.talent.getDesc();
            Vector2 pos = talentValue.transform.localPosition;
            showPopupInfo(pos, null, MyColor.transparent, talentDesc, MyColor.textColorDark);
        }
        else {
            logWarning("there is no talent existed.");
        }
    }
// End of doViewTalentInfo()


    //-------------------------------------------------
    public void showPopupInfo(Vector2 pos, string title, Color titleColor, string desc, Color descColor) {
        // A second call while the popup is visible closes it and cancels its auto-hide, so the
        // same button opens and closes it.
        if (popupInfoPanel.isVisible()) {
            if (autoHideDlgCoroutine != null) {
                StopCoroutine(autoHideDlgCoroutine);
                autoHideDlgCoroutine = null;
            }
            popupInfoPanel.hide();
        }
        else {
            popupInfoPanel.gameObject.SetActive(true);

            // Layout uses a margin of 7 on the left and top and a gap of 5 between title and
            // description. Height = title + desc + gap + 2 * 7, so a title of 20 and a desc of 40
            // give 79, and without a title the gap is 0, giving 54 for the same desc.
            float innerMarginLeft = 7f;
            float innerMarginTopBottom = 5f;
            GameObject titleLblObj = popupInfoPanel.transform.Find("Title").gameObject;
            float titleHeight = 0f;
            if (string.IsNullOrEmpty(title)) {
                titleLblObj.SetActive(false);
            }
            else {
                titleLblObj.SetActive(true);
                MyUtils.changeText(titleLblObj, title);
                MyUtils.setColor(titleLblObj, titleColor);
                titleHeight = titleLblObj.GetHeight();
            }

            GameObject descLblObj = popupInfoPanel.transform.Find("Description").gameObject;
            MyUtils.changeText(descLblObj, desc);
            float descHeight = MyUtils.getActualHeight(descLblObj);
            descLblObj.SetHeight(descHeight);
            RectTransform rTf = descLblObj.GetComponent<RectTransform>();
            if (titleLblObj.activeInHierarchy) {
                rTf.localPosition = new Vector2(innerMarginLeft, -innerMarginLeft - titleHeight - innerMarginTopBottom);
            }
            else {
                rTf.localPosition = new Vector2(innerMarginLeft, -innerMarginLeft);
                innerMarginTopBottom = 0f;
            }

            float panelHeight = titleHeight + descHeight + innerMarginTopBottom + innerMarginLeft * 2;
            popupInfoPanel.SetHeight(panelHeight);
            // The popup is placed 45 units below the anchor label.
            popupInfoPanel.transform.localPosition = new Vector2(pos.x, pos.y - 45f);

            popupInfoPanel.show(MyDialog.AnimationMode.Slide);
            autoHideDlgCoroutine = hidePopupInfo(AUTO_HIDE_SKILL_DIALOG_DURATION);
            StartCoroutine(autoHideDlgCoroutine);
        }
    }
// End of showPopupInfo()


    //-------------------------------------------------
    public IEnumerator hidePopupInfo(float delay = 0f) {
        yield return new WaitForSeconds(delay);
        popupInfoPanel.hide();
    }
// End of hidePopupInfo()


    //-------------------------------------------------
    protected override void adjustContentHeight() {
        if (descVal != null && descContent != null) {
            RectTransform rTf = null;
            // The content height is the text height minus the label's y offset. A text 120 high at
            // y = -10 gives 130, so the text below the offset fits.
            float descHeight = MyUtils.getActualHeight(descVal) - descVal.transform.localPosition.y;
            rTf = descVal.GetComponent<RectTransform>();
            rTf.sizeDelta = new Vector2(rTf.sizeDelta.x, descHeight);
            descContent.SetHeight(descHeight);
        }
        else {
            MyUtils.log("some variables are missing");
        }
    }
// End of adjustContentHeight()


    //-------------------------- Customize monster stuff --------------------------


    //-------------------------- Common/Customize Monster 2 UI --------------------------
    //-------------------------------------------------
    private void processClickButtonRoutine() {
        SoundManager.playClickButton();
    }
// End of processClickButtonRoutine()


    //-------------------------- Customize Monster 2 UI --------------------------
    //-------------------------------------------------
    public void showCustomizeUI() {
        // Enters the grow-star customize view: the grow panel replaces the attribute panel, the
        // grow control and adjustment panels open, and the selection starts on Con.
        processClickButtonRoutine();

        bCustomizing = true;
        attrPanel.SetActive(false);
        growPanel.SetActive(true);
        expPanel.SetActive(false);
        updateGrowControlPanel(true);

        selectedAttrBlockIndex = 0;
        updateSelectedBlockBgPos(selectedAttrBlockIndex);
    }
// End of showCustomizeUI()


    //-------------------------------------------------
    public void doEditCustAttr() {
        // Enters attribute point editing. Favorite, package and the chosen items dialog are
        // hidden, the attribute panel shows with its control panel, and the selection starts on
        // Con.
        processClickButtonRoutine();

        bEditingCustAttr = true;

        btnFavorite.SetActive(false);
        btnPackage.SetActive(false);

        attrPanel.SetActive(true);
        growPanel.SetActive(false);
        expPanel.SetActive(false);

        updateAttrControlPanel(true);
        chosenItemsDlg.hide();

        selectedAttrBlockIndex = 0;
        updateSelectedBlockBgPos(selectedAttrBlockIndex);
    }
// End of doEditCustAttr()


    //-------------------------------------------------
    private GameObject getTargetEditingPanel() {
        // Attribute editing takes priority when both flags are set. With neither flag set the
        // result is null.
        GameObject toBeUpdatedPanel = null;
        if (bEditingCustAttr) {
            toBeUpdatedPanel = attrPanel;
        }
        else if (bCustomizing) {
            toBeUpdatedPanel = growPanel;
        }
        return toBeUpdatedPanel;
    }
// End of getTargetEditingPanel()


    //-------------------------------------------------
    private GameObject getSelectedBlockBG(GameObject panel = null) {
        // With no panel given, the currently edited panel is used. Null is returned when there is
        // no such panel or it has no "Selected Block BG" child.
        if (panel == null) {
            panel = getTargetEditingPanel();
        }

        if (panel != null) {
            Transform tf = panel.transform.Find("Selected Block BG");
            if (tf != null) {
                return tf.gameObject;
            }
        }
        return null;
    }
// End of getSelectedBlockBG()


    //-------------------------------------------------
    private void updateAsEditMode(bool bEditing) {
        // Hides the normal view's buttons and panels while editing and shows them again when
        // editing ends.
        btnCustAttr.SetActive(!bEditing);
        hpMpPanel.SetActive(!bEditing);
        attackAttrPanel.SetActive(!bEditing);
        operationPanel.SetActive(!bEditing);
        btnTutorial.SetActive(!bEditing);
        btnKick.SetActive(!bEditing);
        btnChooseModel.SetActive(!bEditing);
    }
// End of updateAsEditMode()


    //-------------------------------------------------
    private void updateAttrControlPanel(bool bEditing) {
        // Opens or closes the attribute control panel and refreshes its remaining point count.
        updateAsEditMode(bEditing);
        custAttrControlPanel.SetActive(bEditing);
        if (bEditing) {
            GameObject lblRemainPoints = custAttrControlPanel.transform.Find("Remain Points Field").gameObject;
            GameObject lblRemainAttr = custAttrControlPanel.transform.Find("Remain Points Value").gameObject;
            MyUtils.changeText(lblRemainPoints, MyUtils.getString("S_REMAIN_POINTS") + ":");
            MyUtils.changeText(lblRemainAttr, remainAttrPts.ToString());
            MyUtils.repositionFieldAndValueLabel(lblRemainPoints, lblRemainAttr, 3f, true);
        }
    }
// End of updateAttrControlPanel()


    //-------------------------------------------------
    private void updateGrowControlPanel(bool bEditing) {
        // Opens or closes the grow control and adjustment panels, showing the free stars with one
        // decimal, such as "1.5".
        updateAsEditMode(bEditing);
        custGrowControlPanel.SetActive(bEditing);
        adjustmentPanel.SetActive(bEditing);
        if (bEditing) {
            GameObject starLblObj = custGrowControlPanel.transform.Find("Star Icon").gameObject;
            GameObject remainStarLabel = custGrowControlPanel.transform.Find("Remain Stars Value").gameObject;
            MyUtils.changeText(remainStarLabel, remainStars.ToString("F1"));
            MyUtils.repositionFieldAndValueLabel(starLblObj, remainStarLabel, 3f, true);
        }
    }
// End of updateGrowControlPanel()


    //-------------------------------------------------
    private void hideSelectedBlockBG() {
        // Both panels are cleared, because either one may still show a background from an earlier
        // session.
        GameObject lblBg = getSelectedBlockBG(attrPanel);
        if (lblBg != null) {
            lblBg.SetActive(false);
        }
        lblBg = getSelectedBlockBG(growPanel);
        if (lblBg != null) {
            lblBg.SetActive(false);
        }
    }
// End of hideSelectedBlockBG()


    //-------------------------------------------------
    private void updateSelectedBlockBgPos(int index) {
// 참조 대상 panel 가져오기.
        GameObject toBeUpdatedPanel = getTargetEditingPanel();

        // The background is placed 5 units left of and 2 units above the selected row.
        if (toBeUpdatedPanel != null) {
// index에 해당하는 button 가져오기.
            GameObject selectedBlock = getSelectedAttrBlock(index, toBeUpdatedPanel);
// Position 구해서 포인터 배경의 위치 조절.
            Vector3 pos = selectedBlock.transform.localPosition;
            pos.x -= 5;
            pos.y += 2;

            GameObject lblBg = getSelectedBlockBG();
            lblBg.SetActive(true);
            lblBg.transform.localPosition = pos;
        }
        else {
            logWarning("panel is null!");
        }
    }
// End of updateSelectedBlockBgPos()


    //-------------------------------------------------
    private GameObject getSelectedAttrBlock(int index, GameObject parentObj) {
        // Indices outside 0 to 3 give a null key, so the lookup becomes " Block", which finds
        // nothing.
        string keyStr = getAttrKeyByIndex(index) + " Block";
        return parentObj.transform.Find(keyStr).gameObject;
    }
// End of getSelectedAttrBlock()


    //-------------------------------------------------
    private string getAttrKeyByIndex(int index) {
        // Fixed index-to-key order shared by the selection, staging and grow helpers.
        string key = null;
        switch (index) {
            case 0: key = "Con"; break;
            case 1: key = "Str"; break;
            case 2: key = "Dex"; break;
            case 3: key = "Int"; break;
        }
        return key;
    }
// End of getAttrKeyByIndex()


    //-------------------------------------------------
    private float getGrowAttrByIndex(int index) {
        // Reads the grow value of the selected row from the working copy, or 0 for an unknown
        // index.
        float val = 0f;
        switch (index) {
            case 0: val = tmpMonster.growCon; break;
            case 1: val = tmpMonster.growStr; break;
            case 2: val = tmpMonster.growDex; break;
            case 3: val = tmpMonster.growInte; break;
        }
        return val;
    }
// End of getGrowAttrByIndex()


    //-------------------------------------------------
    private void incrGrowAttrByIndex(int index, float val) {
        // Adds val, which may be negative, to the selected grow value of the working copy. Unknown
        // indices are ignored.
        switch (index) {
            case 0: tmpMonster.growCon += val; break;
            case 1: tmpMonster.growStr += val; break;
            case 2: tmpMonster.growDex += val; break;
            case 3: tmpMonster.growInte += val; break;
        }
    }
// End of incrGrowAttrByIndex()


    //-------------------------------------------------
    public void doFinishEditAttr() {
        // Works only in GameScene. The staged points are handed to the monster before the map is
        // cleared; clearing first would apply nothing.
        if (GameScene.instance != null) {
            processClickButtonRoutine();

            bEditingCustAttr = false;

            monster.consumeCustAttrPoints(consumedAttrDic);
            consumedAttrDic.Clear();
            hideSelectedBlockBG();
            updateAttrControlPanel(false);
            updateDisplay();

            // Refreshes the employee list when it is open so that it shows the new stats.
            if (GameScene.instance.employeeListDlg.isVisible()) {
                GameScene.instance.employeeListDlg.updateBlocks(0f);
            }
        }
        else {
            logWarning("gameScnee is null!");
            SoundManager.playError();
        }
    }
// End of doFinishEditAttr()


    //-------------------------------------------------
    public void doCancelEditAttr() {
        // Drops all staged points and restores the full point pool from the monster, leaving the
        // monster's stats unchanged.
        processClickButtonRoutine();

        bEditingCustAttr = false;

        consumedAttrDic.Clear();
        remainAttrPts = monster.getCustAttrPoints();

        hideSelectedBlockBG();
        updateAttrControlPanel(false);
        updateDisplay();
    }
// End of doCancelEditAttr()


    //-------------------------------------------------
    public void doMoveUpSelectedBlock() {
        processClickButtonRoutine();

        // Moving up from Con wraps to Int.
        if (selectedAttrBlockIndex > 0) {
            selectedAttrBlockIndex--;
        }
        else {
            selectedAttrBlockIndex = 3;
        }
        updateSelectedBlockBgPos(selectedAttrBlockIndex);
    }
// End of doMoveUpSelectedBlock()


    //-------------------------------------------------
    public void doMoveDownSelectedBlock() {
        processClickButtonRoutine();

        // Moving down from Int wraps to Con.
        if (selectedAttrBlockIndex < 3) {
            selectedAttrBlockIndex++;
        }
        else {
            selectedAttrBlockIndex = 0;
        }
        updateSelectedBlockBgPos(selectedAttrBlockIndex);
    }
// End of doMoveDownSelectedBlock()


    //-------------------------------------------------
    public void doIncrAttrPoint(MyButton btn) {
        // Each step moves one point from the remaining pool to the selected attribute. With no
        // points left it only plays the error sound.
        int currIndex = selectedAttrBlockIndex;
        string key = getAttrKeyByIndex(currIndex);
        if (remainAttrPts > 0) {
            remainAttrPts--;
            if (consumedAttrDic.ContainsKey(key)) {
                consumedAttrDic[key]++;
            }
            else {
                consumedAttrDic.Add(key, 1);
            }
            updateAttrControlPanel(true);
            updateBasicAttrs();
            SoundManager.play("beep3", 0f, false);
        }
        else {
            SoundManager.play("error", 0f, true);
        }
    }
// End of doIncrAttrPoint()


    //-------------------------------------------------
    public void doDecrAttrPoint(MyButton btn) {
        // Only staged points can be taken back, so a value never drops below the monster's own
        // stat.
        int currIndex = selectedAttrBlockIndex;
        string key = getAttrKeyByIndex(currIndex);
        if (consumedAttrDic.ContainsKey(key) && consumedAttrDic[key] > 0) {
            consumedAttrDic[key]--;
            remainAttrPts++;
            updateAttrControlPanel(true);
            updateBasicAttrs();
            SoundManager.play("beep2", 0f, false);
        }
        else {
            SoundManager.play("error", 0f, true);
        }
    }
// End of doDecrAttrPoint()



    //-------------------------------------------------
    public void doShowTutorialPanel() {
        SoundManager.playClickButton();
        showTutorialPanel();
    }
// End of doShowTutorialPanel()


    //-------------------------------------------------
    public void doShowExtraInfoDialog() {
        // Asks the current scene to open the extra info dialog for the live monster. Nothing
        // happens when no scene is set.
        if (scene != null) {
            scene.showMonsterExtraInfoDlg(monster);
        }
    }
// End of doShowExtraInfoDialog()


    //-------------------------------------------------
    public void doShowEquipmentsDialog() {
        // Passes the mode along, so the equipment dialog opens in the same operating mode as this
        // dialog.
        if (scene != null) {
            scene.showMonsterEquipmentDlg(monster, mode);
        }
    }
// End of doShowEquipmentsDialog()


    //-------------------------------------------------
    public void doShowLearnedMagicsDialog() {
        if (scene != null) {
            scene.showMonsterMagicDlg(monster);
        }
    }
// End of doShowLearnedMagicsDialog()


    //-------------------------------------------------
    public void doShowWeaponFamiliarityDialog() {
        // Passes the working copy, so the familiarity shown follows any dream weapon previewed
        // while customizing.
        if (scene != null) {
            scene.showMonsterFamiliarityDlg(tmpMonster);
        }
    }
// End of doShowWeaponFamiliarityDialog()


    //-------------------------------------------------
    public void doKick() {
        scene.confirm("S_CONFIRM_KICK_CUSTOMER"
            , () => {
            // After confirmation, the customer is removed from GameData. In GameScene the list is
            // refreshed and the monster is kicked, and then the dialog closes. If removal fails,
            // only a warning is logged.
            if (GameData.instance.removeCustomer(monster)) {
                if (scene == GameScene.instance) {
                    bool bNoticeNewMonster = GameScene.instance.monsterListDlg.isVisible();
                    GameScene.instance.updateMonsterListDialogDisplay(bNoticeNewMonster);
                    GameScene.instance.kickMonster(monster);
                }
                SoundManager.play("discard_item", 0f, false);
                hide();
            }
            else {
                MyUtils.logWarning("something is wrong! cannot move the customer: " + monster.name);
            }
        });
    }
// End of doKick()


    //------------------------------------------------
    public void doRemoveFriend() {
        scene.confirm("S_CONFIRM_REMOVE_FRIEND"
            , () => {
            // After confirmation, the friend is removed through ChallengeScene when it exists, and
            // the dialog closes either way.
            if (ChallengeScene.instance != null) {
                ChallengeScene.instance.processRemoveFriend();
            }
            hide();
        });
    }
// End of doRemoveFriend()


    //-------------------------------------------------
    public void doChooseModel() {
        if (isActuallyDragging()) {
            return;
        }

        // A monster with a custom image asks for confirmation before opening the model chooser.
        if (monster.hasCustImage) {
            scene.confirm("S_CONFIRM_HAS_CUST_DRAW_PROCEED"
                , () => {
                if (GameScene.instance != null) {
                    GameScene.instance.showChooseModelDialog(monster);
                }
            });
        }
        else {
            if (GameScene.instance != null) {
                GameScene.instance.showChooseModelDialog(monster);
            }
        }
    }
// End of doChooseModel()


    //-------------------------------------------------
    public void doResetSkill() {
        // Costs 10 gems. It rolls random skills on the copy up to 10 times and gives the live
        // monster the first skill that differs from the current one. If all 10 rolls repeat it,
        // the skill stays the same while the gems are spent and feedAttr still runs.
        int reqNumber = 10;
        Sprite iconSpr = MyUtils.getSpriteFromSheet("icon_gem");
        string gemStr = reqNumber.ToString();
        scene.confirmCust("S_CONFIRM_REINCARNATION"
            , () => {
            if (GameData.instance.decreaseGem(reqNumber)) {
                Skill.Type originalSkilType = tmpMonster.skillType;
                for (int i = 0; i < 10; i++) {
                    tmpMonster.feedRandomSkill();
                    if (tmpMonster.skillType != originalSkilType) {
                        monster.feedSkill(tmpMonster.skillType, false);
                        break;
                    }
                }
                monster.feedAttr(1f, false);
                SoundManager.play("reset_skill", 0f, false);

                updateDisplay();
                scene.showPlayerInfo(true);
            }
            else {
                scene.alert("S_ALERT_GEM_IS_NOT_ENOUGH");
                SoundManager.playError();
            }
        }, null, iconSpr, gemStr, 50f);
    }
// End of doResetSkill()


    //-------------------------------------------------
    private void resetTmpGrowAttr() {
        // Moves every assigned grow point back into remainStars, adding whatever
        // getTotalGrowlPoints returns, and zeroes all four grow values.
        remainStars += tmpMonster.getTotalGrowlPoints();
        tmpMonster.growCon = 0f;
        tmpMonster.growStr = 0f;
        tmpMonster.growDex = 0f;
        tmpMonster.growInte = 0f;
    }
// End of resetTmpGrowAttr()


    //-------------------------------------------------
    private void feedTmpMonster() {
        // The grow values are copied before calculateBasicAttrByGrowAttr, so the basic stats are
        // recalculated from the new values.
        monster.growCon = tmpMonster.growCon;
        monster.growStr = tmpMonster.growStr;
        monster.growDex = tmpMonster.growDex;
        monster.growInte = tmpMonster.growInte;

        monster.calculateBasicAttrByGrowAttr();
// 승급 초기화.
        monster.summitLv = tmpMonster.summitLv;

// 성장 스탯 초기화.
        monster.resetCustAttrPoints();

// 보유 스킬 및 숙련도 초기화.
        if (monster.dreamWeapon != tmpMonster.dreamWeapon) {
            monster.dreamWeapon = tmpMonster.dreamWeapon;
            monster.wepFamiliarDic.Clear();
            monster.initWeaponFamiliar();
        }
        if (monster.talentType != tmpMonster.talentType) {
            monster.feedTalent(tmpMonster.talentType);
        }
        if (monster.skillType != tmpMonster.skillType) {
            monster.feedSkill(tmpMonster.skillType, false);
        }
        monster.feedAttr(1f, false);
    }
// End of feedTmpMonster()


    //-------------------------------------------------
    public void doResetGrowStar() {
        // Frees all assigned stars and redraws the rows and the free-star count.
        SoundManager.play("beep2", 0f, false);
        resetTmpGrowAttr();
        updateGrowControlPanel(true);
        updateGrowStars();
    }
// End of doResetGrowStar()


    //-------------------------------------------------
    public void doIncrGrowStar() {
        int currIndex = selectedAttrBlockIndex;
        // Moves half a star from the free pool to the selected row. Free stars of 1.0 allow two
        // presses.
        if (remainStars > 0f) {
            float increment = 0.5f;
            remainStars -= increment;
            incrGrowAttrByIndex(currIndex, increment);
            didAdjustment();

            updateGrowControlPanel(true);
            updateGrowStars();
            SoundManager.play("beep3", 0f, false);
        }
        else {
            SoundManager.playError();
        }
    }
// End of doIncrGrowStar()


    //-------------------------------------------------
    public void doDecrGrowStar() {
        int currIndex = selectedAttrBlockIndex;
        float currVal = getGrowAttrByIndex(currIndex);
        // Moves half a star back to the free pool, but only while the selected row is above zero.
        if (currVal > 0f) {
            float decrement = 0.5f;
            remainStars += decrement;
            incrGrowAttrByIndex(currIndex, -decrement);
            didAdjustment();

            updateGrowControlPanel(true);
            updateGrowStars();
            SoundManager.play("beep2", 0f, false);
        }
        else {
            SoundManager.playError();
        }
    }
// End of doDecrGrowStar()


    //-------------------------------------------------
    public void doAdjustDreamWeapon(bool bNext) {
        processClickButtonRoutine();

        // Cycles the copy's dream weapon from Sword to Crossbow in enum order, wrapping at both
        // ends, and resets the copy's familiarity for the new weapon.
        if (bNext) {
            tmpMonster.dreamWeapon++;
            if ((int)tmpMonster.dreamWeapon > (int)Weapon.Type.Crossbow) {
                tmpMonster.dreamWeapon = Weapon.Type.Sword;
            }
        }
        else {
            tmpMonster.dreamWeapon--;
            if ((int)tmpMonster.dreamWeapon == (int)Weapon.Type.Unknown) {
                tmpMonster.dreamWeapon = Weapon.Type.Crossbow;
            }
        }
        tmpMonster.wepFamiliarDic.Clear();
        tmpMonster.initWeaponFamiliar();

        updateDisplay();
        didAdjustment();
    }
// End of doAdjustDreamWeapon()


    //-------------------------------------------------
    public void doAdjustTalent(bool bNext) {
        processClickButtonRoutine();

        // Cycles the talent from Constitution to MagicalShield, wrapping at both ends, and applies
        // it to the copy only.
        Talent.Type newType = tmpMonster.talentType;
        if (bNext) {
            newType++;
            if ((int)newType > (int)Talent.Type.MagicalShield) {
                newType = Talent.Type.Constitution;
            }
        }
        else {
            newType--;
            if ((int)newType == (int)Talent.Type.Unknown) {
                newType = Talent.Type.MagicalShield;
            }
        }

        tmpMonster.feedTalent(newType);

        updateDisplay();
        didAdjustment();
    }
// End of doAdjustTalent()


    //-------------------------------------------------
    public void doAdjustSkill(bool bNext) {
        processClickButtonRoutine();

        Skill.Type newType = tmpMonster.skillType;
        // Moving forward past Berserk or past WeaponMastery stays on that entry. Moving back onto
        // Unknown jumps to Bloodlust, and moving back onto Passive_Begin jumps to Charm. Only the
        // copy changes.
        if (bNext) {
            newType++;
            if (newType == Skill.Type.Berserk + 1) {
                newType = Skill.Type.Berserk;
            }
            else if (newType == Skill.Type.WeaponMastery + 1) {
                newType = Skill.Type.WeaponMastery;
            }
        }
        else {
            newType--;
            if (newType == Skill.Type.Unknown) {
                newType = Skill.Type.Bloodlust;
            }
            else if (newType == Skill.Type.Passive_Begin) {
                newType = Skill.Type.Charm;
            }
        }

        tmpMonster.feedSkill(newType, false);

        updateDisplay();
        didAdjustment();
    }
// End of doAdjustSkill()


    //-------------------------------------------------
    private void didAdjustment() {
        // Shows the finish button once anything has been adjusted.
        btnFinishCustomize.SetActive(true);
    }
// End of didAdjustment()


    //-------------------------------------------------
    public void doFinishCustomize() {
        // Finishing is refused while free stars remain. The cost is half of getRelevantGems with
        // integer division, so 15 gives 7.
        if (remainStars > 0f) {
            scene.alert("S_ALERT_ACCEPT_CANNOT_FINISH_CUSTOMIZE");
            SoundManager.playError();
            return;
        }

        int reqNumber = monster.getRelevantGems() / 2;
        Sprite iconSpr = MyUtils.getSpriteFromSheet("icon_gem");
        string gemStr = reqNumber.ToString();
        scene.confirmCust("S_CONFIRM_FINISH_CUSTOMIZE"
            , () => {
            if (GameData.instance.decreaseGem(reqNumber)) {
                // After the gems are paid, the copy is written into the live monster and the
                // display and player info are refreshed.
                feedTmpMonster();
                updateDisplay();
                scene.showPlayerInfo(true);

                if (GameScene.instance != null) {
                    // In GameScene the customize machine sprite is given the monster, and the
                    // monster list is closed.
                    EquipmentSprite eqSpr = GameScene.instance.getTargetEquipmentSprite(Equipment.Type.CustomizeMachine);
                    if (eqSpr != null) {
                        eqSpr.setTriggeredMonster(monster);
                    }

                    GameScene.instance.hideMonsterListDialog();
                }
            }
            else {
                scene.alert("S_ALERT_GEM_IS_NOT_ENOUGH");
                SoundManager.playError();
            }
        }, null, iconSpr, gemStr, 50f);
    }
// End of doFinishCustomize()



    //-------------------------------------------------
    public void doRename() {
        // Renaming is allowed only from the list view, in GameScene, for a monster that passes
        // isMonster(false) and is a customer. Other monsters get a growl and an error sound.
        if (isActuallyDragging()) {
            return;
        }

        if (mode != ItemInfoDialog.Mode.ViewFromList) {
            return;
        }

        if (GameScene.instance != null && monster != null) {
            if (monster.isMonster(false) && monster.bCustomer) {
                string oldStr = lblName.GetComponent<Text>().text;
                lblName.SetActive(false);
                inputerName.SetActive(true);
                // Swaps the name label for a focused input field prefilled with the current label
                // text, and hides the close button until the rename is done.
                EventSystem.current.SetSelectedGameObject(inputerName);
                btnDoneRename.SetActive(true);
                btnClose.SetActive(false);
                InputField inputField = inputerName.GetComponent<InputField>();
                inputField.text = oldStr;
            }
            else {
                GameManager.Instance.getCurrScene().growl("S_GROWL_RENAME_MONSTER_DISABLED");
                SoundManager.playError();
            }
        }
    }
// End of doRename()


    //-------------------------------------------------
    public void doFinishRename() {
        InputField inputField = inputerName.GetComponent<InputField>();
        // A blank or whitespace-only entry is stored as null.
        string newStr = inputField.text.Trim();
        if (string.IsNullOrEmpty(newStr)) {
            newStr = null;
        }
        monster.displayName = newStr;
        showDisplayName();
        inputField.text = string.Empty;

        // Updates the name in the monster list when the list is open.
        if (GameScene.instance.monsterListDlg.isVisible()) {
            GameScene.instance.monsterListDlg.updateMonsterBlockName(monster);
        }
    }
// End of doFinishRename()


    //-------------------------------------------------
    private void showDisplayName() {
        // Returns to label mode with monster.name, hiding the input field and the done button and
        // showing the close button again.
        string monsterName = monster.name;
        MyUtils.changeText(lblName, monsterName);
        lblName.SetActive(true);
        inputerName.SetActive(false);
        btnDoneRename.SetActive(false);
        btnClose.SetActive(true);
    }
// End of showDisplayName()


    //-------------------------------------------------
    public void hideKickButton() {
        btnKick.SetActive(false);
    }
// End of hideKickButton()


    //-------------------------------------------------
    public override void doClose(MyDialog.AnimationMode mode = MyDialog.AnimationMode.Unknown) {
        // In the equipment-action modes, the monster's sprite is told with false that the action
        // ended, before the dialog closes.
        if (GameScene.instance != null && isForOperating()) {
            MonsterSprite mSpr = GameScene.instance.findMonsterSpriteByData(monster);
            if (mSpr != null) {
                mSpr.notifyEquipmentActionDone(false);
            }
            else {
                logWarning("cannot find related monster sprite object!");
            }
        }

        base.doClose(mode);
    }
// End of doClose()


    //-------------------------------------------------
    public bool isDifferentMonster(Monster m) {
        // Reference comparison: a copy of the same monster counts as different.
        return (m != monster);
    }
// End of isDifferentMonster()


    // -------------------------------------------------
    // testing
    //-------------------------------------------------
    private void testing() {
    }
// End of testing()



}
