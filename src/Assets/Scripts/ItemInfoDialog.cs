/*
 * Shows one item's picture, stars, name, level, durability, stats, description and price rows in a
 * dialog, and offers the actions that the Mode passed to show allows. show is the entry point: it
 * stores the item, mode and scene, fills labels through the weapon, armor and potion description
 * builders, toggles the action buttons, stacks price panels cloned from a hidden template, and
 * finally sizes the description area with adjustContentHeight. The button handlers read the item
 * and mode left by the last show call and check, as each needs, tutorial state, costs and money.
 * Each then either alerts or hands the item to GameScene or the player's employee, often through a
 * confirm dialog whose callback repeats the checks.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

/// <summary>
/// Holds the item and mode of the current showing, and every handler below acts on that pair, so
/// the handlers work only after show has run with a non-null item.
/// </summary>
public class ItemInfoDialog : MyDialog {
	/// <summary>
	/// Selects which action buttons and price rows show builds; values 0 to 15 are explicit and the
	/// last two continue the sequence as 16 and 17. Only Craft, Depository, Rack, Enchant,
	/// GeneralRepair, AdvanceRepair, Upgrade and the three Pick modes change behavior in this
	/// class; every other value gets the default price row and no mode buttons.
	/// </summary>
	public enum Mode {
        Unknown             = 0,
        ViewFromList        = 1,
        ViewFromFriendList  = 2,
        Craft               = 3,
        Depository          = 4,
        Rack                = 5,
        Enchant             = 6,
        GeneralRepair       = 7,
        AdvanceRepair       = 8,
        Upgrade             = 9,
        CustomerPicked      = 10,
        Trashcan            = 11,
        Decompose           = 12,
        PickForRecommend    = 13,
        PickForTransformTarget  = 14,
        PickForTransformAdditive= 15,
        Reincarnation,
        CustomizeMonster,
	};

    /// <summary>
    /// When set, adjustContentHeight moves the top edge of the description panel 35 units higher
    /// for a shorter layout.
    /// </summary>
    public bool bSmallSize;

    public GameObject picture;
    public GameObject lblLevel;
    public GameObject namePanel;
    public GameObject lblName;
    public GameObject inputerName;
    public GameObject btnDoneRename;
    public GameObject iconDurability;
    public GameObject lblDurability;
    public GameObject attackAttrPanel;
    public GameObject damage;
    public GameObject accuracy;
    public GameObject fireDmg;
    public GameObject iceDmg;
    public GameObject lightningDmg;
    public GameObject poisonDmg;

    public GameObject defendAttrPanel;
    /// <summary>
    /// Declared with new because the base class already has a member named ac; this label receives
    /// the armor's ac value and hides that inherited member inside this class.
    /// </summary>
    public new GameObject ac;
    public GameObject dodge;
    public GameObject fireResist;
    public GameObject iceResist;
    public GameObject lightningResist;
    public GameObject poisonResist;

    public GameObject descPanel;
    /// <summary>
    /// Parent of the description text and, when the price template sits under it, of the cloned
    /// price rows; adjustContentHeight sets its height and show resets its position.
    /// </summary>
    public GameObject descContent;
    public GameObject descVal;
    /// <summary>
    /// Label placed right after the quality line to show the extra factor as a bonus percent; show
    /// hides it and the description builders show it again only when extraFactor is positive.
    /// </summary>
    public GameObject extraFactorStr;

    /// <summary>
    /// Hidden prototype row; createPricePanel clones it beside itself and looks up children named
    /// Field, Icon, Value and Factor, so the template must keep those names.
    /// </summary>
    public GameObject pricePanelTemplate;
    public GameObject btnEnchant;
    public GameObject btnRepair;
    public GameObject btnAdvanceRepair;
    public GameObject btnUpgrade;
    public GameObject btnChoose;
    public GameObject btnPutChest;
    public GameObject btnPutRack;
    public GameObject btnTrashcan;
    public GameObject btnInfo;
    public GameObject btnSwitchNotForSale;

    protected Item item;
    protected Mode mode;

    /// <summary>
    /// Price rows created by the latest show; they are destroyed and the list emptied at the start
    /// of the next show so rows never pile up.
    /// </summary>
    protected List<GameObject> pricePanelList = new List<GameObject>();

    /// <summary>
    /// Hides the template once on load so only its clones are ever visible.
    /// </summary>
    protected override void Awake() {
        base.Awake();

        pricePanelTemplate.SetActive(false);
    }

    /// <summary>
    /// Shows or hides the parts of the dialog that need an item; with false the star icons under
    /// the picture are also removed. In both cases the name label is reset to the localized none
    /// text in gray, which show then overwrites through showDisplayName when an item exists.
    /// </summary>
    private void updateUIs(bool bVisible) {
        if (attackAttrPanel != null) {
            attackAttrPanel.SetActive(bVisible);
        }
        if (defendAttrPanel != null) {
            defendAttrPanel.SetActive(bVisible);
        }
        if (descPanel != null) {
            descPanel.SetActive(bVisible);
        }
        if (btnTrashcan != null) {
            btnTrashcan.SetActive(bVisible);
        }
        if (btnRepair != null) {
            btnRepair.SetActive(bVisible);
        }
        if (iconDurability != null) {
            iconDurability.SetActive(bVisible);
        }
        if (lblDurability != null) {
            lblDurability.SetActive(bVisible);
        }
        if (btnSwitchNotForSale != null) {
            btnSwitchNotForSale.SetActive(bVisible);
        }
        if (btnInfo != null) {
            btnInfo.SetActive(bVisible);
        }
        if (btnDoneRename != null) {
            btnDoneRename.SetActive(bVisible);
        }
        if (lblLevel != null) {
            lblLevel.SetActive(bVisible);
        }
        if (btnInfo != null) {
            btnInfo.SetActive(bVisible);
        }
        if (!bVisible) {
            clearStars(picture);
        }

        if (lblName != null) {
            string noneStr = MyUtils.getString("S_NONE");
            MyUtils.changeText(lblName, noneStr);
            MyUtils.setColor(lblName, MyColor.gray);
        }
    }

    /// <summary>
    /// Fills the dialog for it in aMode and returns false only when base.show refuses to open.
    /// mode, item and scene are assigned before that call, so they change even when it returns
    /// false. A null item shows a placeholder icon with the empty layout and stops; otherwise the
    /// steps run in order, picture, level, name, durability, stats, description, buttons, price
    /// rows, then content height, which relies on visibility and heights set by the earlier steps.
    /// </summary>
    public virtual bool show(MyScene aScene, Item it, Mode aMode, bool bPlaySoundEffect = true) {
        this.mode = aMode;
        this.item = it;
        scene = aScene;

        if (base.show(AnimationMode.Slide, bPlaySoundEffect) == false) {
            return false;
        }

        if (item == null) {
            Sprite sprite0 = MyUtils.getSpriteFromSheet("icon_xxx");
            MyUtils.changeSprite(picture, sprite0);
            updateUIs(false);
            return true;
        }

        updateUIs(true);

        string fileName = item.getSpriteFilename();
        // Item sprites come from the items_atlas sheet, while the placeholder above uses the
        // default sheet lookup.
        Sprite sprite = MyUtils.getSpriteFromSheet(fileName, "items_atlas");
        MyUtils.changeSprite(picture, sprite);
        showStars(picture);

        // set Level
        string levelStr = "L" + item.level;
        // Level shows as L followed by the number, so level 3 gives L3.
        MyUtils.changeText(lblLevel, levelStr);

        // set Name
        showDisplayName();

        if (lblDurability != null) {
            // Shown durability is the stored value divided by ten and rounded up: durability 95
            // with max 100 shows 10 / 10, and 90 shows 9.
            int currDur = (int)Mathf.Ceil(item.durability / 10f);
            int maxDur = (int)Mathf.Ceil(item.maxDurability / 10f);
            string dur = currDur + " / " + maxDur;
            MyUtils.changeText(lblDurability, dur);
            lblDurability.SetActive(true);
        }

        // Hidden by default; a description builder re-shows it only for a non-prototype item with
        // a positive extraFactor.
        extraFactorStr.SetActive(false);

        string descStr = string.Empty;
        // One of the three branches sets the stat panels and description; an item that is none of
        // weapon, armor or potion keeps descStr empty and both attribute panels stay active from
        // updateUIs(true).
        if (item.isWeapon) {
            if (btnInfo != null) {
                btnInfo.SetActive(true);
            }
            attackAttrPanel.SetActive(true);
            defendAttrPanel.SetActive(false);

            Weapon wep = (Weapon)item;

            string str = null;
            // A prototype staff shows 0 damage, and each elemental label gets 0| followed by
            // dmgMin instead of the weapon's own elemental values.
            if (wep.isStaff && wep.bPrototype) {
                MyUtils.changeText(damage, "0");
            } else {
                str = wep.dmgMin + " ~ " + wep.dmgMax;
                MyUtils.changeText(damage, str);
            }
            str = MyUtils.getPercentageValueStr(wep.r_accuracy, 1);
            MyUtils.changeText(accuracy, str);
            if (wep.isStaff && wep.bPrototype) {
                string valRangeStr = "0|" + wep.dmgMin;
                MyUtils.changeText(fireDmg, valRangeStr);
                MyUtils.changeText(iceDmg, valRangeStr);
                MyUtils.changeText(lightningDmg, valRangeStr);
                MyUtils.changeText(poisonDmg, valRangeStr);
            } else {
                MyUtils.changeText(fireDmg, wep.fireDmg.ToString());
                MyUtils.changeText(iceDmg, wep.iceDmg.ToString());
                MyUtils.changeText(lightningDmg, wep.lightningDmg.ToString());
                MyUtils.changeText(poisonDmg, wep.poisonDmg.ToString());
            }

            // The builder both writes descVal and returns the text, which is needed below to
            // decide whether to measure the description height.
            descStr = showWeaponDesc(wep);
        }
        else if (item.isArmor) {
            if (btnInfo != null) {
                btnInfo.SetActive(true);
            }
            attackAttrPanel.SetActive(false);
            defendAttrPanel.SetActive(true);

            Armor amr = (Armor)item;
            MyUtils.changeText(ac, amr.ac.ToString());
            MyUtils.changeText(dodge, MyUtils.getPercentageValueStr(amr.r_dodgeChance, 1));
            MyUtils.changeText(fireResist, MyUtils.getPercentageValueStr(amr.r_fireResist, 0));
            MyUtils.changeText(iceResist, MyUtils.getPercentageValueStr(amr.r_iceResist, 0));
            MyUtils.changeText(lightningResist, MyUtils.getPercentageValueStr(amr.r_lightningResist, 0));
            MyUtils.changeText(poisonResist, MyUtils.getPercentageValueStr(amr.r_poisonResist, 0));

            descStr = showArmorDesc(amr);
        }
        else if (item.isPotion) {
            if (btnInfo != null) {
                btnInfo.SetActive(false);
            }
            attackAttrPanel.SetActive(false);
            defendAttrPanel.SetActive(false);
            
            Potion ptn = (Potion)item;
            descStr = showPotionDesc(ptn);
        }

        // so descStr != null
        float singleLineHeight = 0;
        // Only a description longer than one character is measured; singleLineHeight becomes the
        // text's actual height minus descVal's local y, and stays 0 for an empty description so
        // price rows start at the top.
        if (descStr.Length > 1) {
            // the bottom of description doesn't change even though lines are added
            float baseLine = descVal.transform.localPosition.y;
            float actualHeight = MyUtils.getActualHeight(descVal);
            singleLineHeight = actualHeight - baseLine;
        }

        // The action buttons are hidden first so that only the ones chosen below for this mode
        // remain, and nothing from a previous show carries over.
        if (btnTrashcan != null) {
            btnTrashcan.SetActive(false);
        }
        if (btnEnchant != null) {
            btnEnchant.SetActive(false);
        }
        if (btnRepair != null) {
            btnRepair.SetActive(false);
        }
        if (btnAdvanceRepair != null) {
            btnAdvanceRepair.SetActive(false);
        }
        if (btnUpgrade != null) {
            btnUpgrade.SetActive(false);
        }
        if (btnChoose != null) {
            btnChoose.SetActive(false);
        }
        if (btnPutChest != null) {
            btnPutChest.SetActive(false);
        }
        if (btnPutRack != null) {
            btnPutRack.SetActive(false);
        }
        if (btnSwitchNotForSale != null) {
            btnSwitchNotForSale.SetActive(false);
        }

        // Mode-specific action buttons appear only inside GameScene and never for prototype items;
        // elsewhere the dialog is view-only apart from the info button.
        if (scene == GameScene.instance && item.bPrototype == false) {
            // Depository offers moving to a rack, toggling not-for-sale and trashing; the two
            // update calls sync the rack button's enabled state and the toggle's icon with
            // item.bNotForSale.
            if (mode == Mode.Depository) {
                btnPutRack.SetActive(true);
                btnSwitchNotForSale.SetActive(true);
                updatePutRackButton();
                updateNotForSaleButton();

                btnTrashcan.SetActive(true);
            }
            else if (mode == Mode.Rack) {
                // Rack mode shows the return-to-chest button only when the item belongs to a rack.
                if (item.rack != null) {
                    btnPutChest.SetActive(true);
                }

                btnTrashcan.SetActive(true);
            }
            else if (mode == Mode.Enchant || mode == Mode.GeneralRepair || mode == Mode.AdvanceRepair || mode == Mode.Upgrade) {
                // The workshop modes need an owned weapon or armor; AdvanceRepair shows both the
                // normal repair button and btnAdvanceRepair.
                if (item.owner != null) {
                    if (item.isWeapon || item.isArmor) {
                        GameObject bigBtn = null;
                        bool toCheckLevelCap = false;
                        if (mode == Mode.Enchant) {
                            bigBtn = btnEnchant;

                            int totalAttrCnt = item.getAttrConsumedCapacity();
                            if (totalAttrCnt >= 10) {
                                toCheckLevelCap = true;
                            }
                        }
                        else if (mode == Mode.GeneralRepair) {
                            bigBtn = btnRepair;

                            if (item.durability >= item.maxDurability) {
                                toCheckLevelCap = true;
                            }
                        }
                        else if (mode == Mode.Upgrade) {
                            bigBtn = btnUpgrade;
                            
                            if (item.level >= 10) {
                                toCheckLevelCap = true;
                            }
                        }
                        else if (mode == Mode.AdvanceRepair) {
                            bigBtn = btnRepair;
                            btnAdvanceRepair.SetActive(true);
                        }
                        
                        if (bigBtn != null) {
                            bigBtn.SetActive(true);
                        }
                    }
                }
            }
            else if (mode == Mode.PickForRecommend || mode == Mode.PickForTransformTarget || mode == Mode.PickForTransformAdditive) {
                // All three picking modes share the single choose button, which leads to doChoose.
                btnChoose.SetActive(true);
            }
        }

        // set Description
        foreach (GameObject pricePanel in pricePanelList) {
            // Rows from the previous showing are destroyed before the list is cleared, so each
            // show starts with a fresh set of price panels.
            GameObject.Destroy(pricePanel);
        }
        pricePanelList.Clear();

        // Craft mode shows the base price under the craft cost label, every other mode shows
        // getAcutalPrice(null) as the price. Only Rack mode passes the selling factor, so only
        // there can the Factor suffix appear on this row.
        int itemPrice = (mode == Mode.Craft) ? item.price : item.getAcutalPrice(null);
        float itemPriceFactor = (mode == Mode.Rack) ? item.getSellingFactor() : 1;
        string fieldStr = (mode == Mode.Craft) ? "S_CRAFT_COST" : "S_PRICE";
        // Price rows are stacked below the description: each call places its row at the running
        // offset and returns its height, which is added before the next call. With a description
        // height of 60 and a 30-unit template, the price row sits at y -62, adds 34, and a
        // following cost row lands at y -96.
        float panelh = createPricePanel(singleLineHeight, fieldStr, itemPrice, itemPriceFactor);
        singleLineHeight += panelh;

        // AdvanceRepair adds two cost rows, the max-durability increase cost and then the normal
        // repair cost; the other workshop modes add one row each, and any other mode adds none.
        if (mode == Mode.AdvanceRepair) {
            int incrMaxDurCost = item.getAdvanceRepairCost();
            panelh = createPricePanel(singleLineHeight, "S_INCR_MAX_DUR_COST", incrMaxDurCost);
            singleLineHeight += panelh;

            int repairCost = item.getRepairCost();
            panelh = createPricePanel(singleLineHeight, "S_REPAIR_COST", repairCost);
            singleLineHeight += panelh;
        }
        else if (mode == Mode.GeneralRepair) {
            int repairCost = item.getRepairCost();
            panelh = createPricePanel(singleLineHeight, "S_REPAIR_COST", repairCost);
            singleLineHeight += panelh;
        }
        else if (mode == Mode.Enchant) {
            int enchCost = item.getEnchantCost(ItemAttr.Type.Unknown);
            panelh = createPricePanel(singleLineHeight, "S_ENCHANT_COST", enchCost);
            singleLineHeight += panelh;
        }
        else if (mode == Mode.Upgrade) {
            int upgCost = item.getUpgradeCost();
            panelh = createPricePanel(singleLineHeight, "S_UPGRADE_COST", upgCost);
            singleLineHeight += panelh;
        }
        else {
        }

        // fix the height of the desc labels
        adjustContentHeight(singleLineHeight);
        // Resets the content's local position to (3, 0) after every fill, whatever offset it was
        // left at.
        descContent.transform.localPosition = new Vector2(3, 0);

        return true;
    }

    /// <summary>
    /// Stops the picture's shine before the base hide so the effect material is not left on the
    /// picture for the next showing.
    /// </summary>
    public override bool hide(AnimationMode mode = AnimationMode.Unknown, bool bPlaySoundEffect = true) {
        // remove shining effect if any
        stopShineItemPicture();

        return base.hide(mode, bPlaySoundEffect);
    }

    /// <summary>
    /// Appends one line per positive base stat among hp, mp, con, str, dex and inte; zero or
    /// negative values add nothing. For potions hp and mp use the restore wording and for
    /// everything else the increase wording, so a potion with hp 50 adds the S_RESTORE_HP text
    /// followed by : 50.
    /// </summary>
    private string appendBaseAttrDesc(string descStr) {
        if (item != null) {
            if (item.hp > 0) {
                string attrName;
                if (item.isPotion) {
                    attrName = "S_RESTORE_HP";
                }
                else {
                    attrName = "S_INCR_HP";
                }
                descStr = descStr + MyUtils.getString(attrName) + ": " + item.hp + "\n";
            }
            if (item.mp > 0) {
                string attrName;
                if (item.isPotion) {
                    attrName = "S_RESTORE_MP";
                }
                else {
                    attrName = "S_INCR_MP";
                }
                descStr = descStr + MyUtils.getString(attrName) + ": " + item.mp + "\n";
            }
            if (item.con > 0) {
                descStr = descStr + MyUtils.getString("S_INCR_CON") + ": " + item.con + "\n";
            }
            if (item.str > 0) {
                descStr = descStr + MyUtils.getString("S_INCR_STR") + ": " + item.str + "\n";
            }
            if (item.dex > 0) {
                descStr = descStr + MyUtils.getString("S_INCR_DEX") + ": " + item.dex + "\n";
            }
            if (item.inte > 0) {
                descStr = descStr + MyUtils.getString("S_INCR_INT") + ": " + item.inte + "\n";
            }
        }
        return descStr;
    }

    /// <summary>
    /// Appends the item's overall attribute dictionary, skipping every type for which
    /// ItemAttr.isAbleToAdjustItem is true. Percentage types are formatted by getPercentageValueStr
    /// and no-value types print only their name; each entry ends with a newline that the caller
    /// trims from the final line.
    /// </summary>
    private string appendAdditionalAttrDesc(string descStr) {
        if (item != null) {
            Dictionary<ItemAttr.Type, int> attrDic = item.getOverallAttrValueDic();
            foreach (KeyValuePair<ItemAttr.Type, int> pair in attrDic) {
                ItemAttr.Type key = pair.Key;
                int val = pair.Value;

                if (ItemAttr.isAbleToAdjustItem(key) == false) {
                    string valStr = val.ToString();
                    if (ItemAttr.isValuePercentage(key)) {
                        valStr = MyUtils.getPercentageValueStr(val);
                    }

                    descStr += ItemAttr.getName(key);
                    if (ItemAttr.isNoValue(key) == false) {
                        descStr = descStr + ": " + valStr;
                    }
                    descStr += "\n";
                }
            }
        }

        return descStr;
    }

    /// <summary>
    /// Localized extra prefix; a separating space is added only when the game language is not an
    /// Asian language.
    /// </summary>
    private string getExtraPrefix() {
        string str = MyUtils.getString("S_EXTRA");
        if (GameManager.isAsiaLanguage() == false) {
            str += " ";
        }
        return str;
    }

    /// <summary>
    /// Clones the template as a row named Price Panel at offsetY below the top, lays out label,
    /// icon, value and optional factor left to right, and returns the row height plus 4 so the
    /// caller can stack the next row. The factor suffix appears only for factor above 1, inside
    /// GameScene, on a non-prototype item with no owner; the default of 0 keeps it hidden.
    /// </summary>
    private float createPricePanel(float offsetY, string fieldKey, int value, float factor = 0f) {
        GameObject panel = GameObject.Instantiate(pricePanelTemplate);
        panel.name = "Price Panel";
        // The clone shares the template's parent, which lets clearPricePanels find it by name when
        // that parent is descContent.
        panel.transform.SetParent(pricePanelTemplate.transform.parent);
        panel.SetActive(true);

        // Tracked so that the next show call can destroy it.
        pricePanelList.Add(panel);
        
        RectTransform rect = panel.GetComponent<RectTransform>();
        // should be different from the templates
        panel.transform.localPosition = new Vector2(0, -(offsetY+2));
        // Row height includes 4 units of spacing, matching the 2-unit gap applied above through
        // offsetY + 2.
        float panelHeight = rect.GetHeight() + 4;

        // put Field
        GameObject field = panel.transform.Find("Field").gameObject;
        MyUtils.changeText(field.gameObject, MyUtils.getString(fieldKey) + ":");
        float fieldWidth = MyUtils.getActualWidth(field);

        // put Icon
        GameObject middle = panel.transform.Find("Icon").gameObject;
        // Each piece starts where the previous one ends: the icon 10 units after the label's
        // measured width, the value 5 after the icon, the factor 10 after the value.
        Vector3 pos = field.transform.localPosition;
        pos.x += fieldWidth + 10;
        middle.transform.localPosition = pos;
        float middleWidth = MyUtils.getBoundarySize(middle).x;

        // put Value
        GameObject dval = panel.transform.Find("Value").gameObject;
        MyUtils.changeText(dval.gameObject, value.ToString());
        pos = middle.transform.localPosition;
        pos.x += middleWidth+5;
        dval.transform.localPosition = pos;
        float dvalWidth = MyUtils.getActualWidth(dval);

        // put Factor
        GameObject factorField = panel.transform.Find("Factor").gameObject;
        if (scene == GameScene.instance && item.bPrototype == false && item.bHasOwner == false) {
            if (factor > 1) {
                factorField.SetActive(true);

                pos = dval.transform.localPosition;
                pos.x += dvalWidth+10;
                factorField.transform.localPosition = pos;

                // Shows the factor as a percent increase, so factor 1.25 gives (+25%).
                MyUtils.changeText(factorField, "(+" + ((factor-1)*100).ToString("F0") + "%)");
            }
            else {
                factorField.SetActive(false);
            }
        }
        else {
            factorField.SetActive(false);
        }

        return panelHeight;
    }

    /// <summary>
    /// Destroys every child of descContent named Price Panel by scanning the hierarchy rather than
    /// pricePanelList, gathering the matches first and destroying them in a second loop.
    /// </summary>
    protected void clearPricePanels() {
        List<GameObject> panelList = new List<GameObject>();
        foreach (Transform child in descContent.transform) {
            if (child.name == "Price Panel") {
                GameObject panel = child.gameObject;
                panelList.Add(panel);
            }
        }

        for (int i = 0; i < panelList.Count; i++) {
            GameObject panel = panelList[i];
            GameObject.Destroy(panel);
        }
    }

    /// <summary>
    /// Builds the weapon description, writes it to descVal and returns it for show's height
    /// measurement. Non-prototype weapons start with a quality line equal to (mainAttrFactor +
    /// extraFactor) × 100 rounded, so 0.9 and 0.15 give 105%.
    /// </summary>
    protected string showWeaponDesc(Weapon wep) {
        string descStr = string.Empty;

        if (wep.bPrototype == false) {
            float q = (wep.mainAttrFactor + wep.extraFactor) * 100;
            descStr = descStr + MyUtils.getString("S_QUALITY") + ": " + (Mathf.RoundToInt(q).ToString("F0")) + "%\n";
            // The quality line alone is written first so its width can be measured to place
            // extraFactorStr right after it; the full text replaces it at the end, so this order
            // has to stay.
            MyUtils.changeText(descVal, descStr);

            if (wep.extraFactor > 0) {
                extraFactorStr.SetActive(true);
                float actualWidth = MyUtils.getActualWidth(descVal);
                Vector3 pos = descVal.transform.localPosition;
                pos.x += actualWidth + 10;
                extraFactorStr.transform.localPosition = pos;

                // An extraFactor of 0.15 shows (+15%) beside the quality line.
                MyUtils.changeText(extraFactorStr, "(+" + ((wep.extraFactor) * 100).ToString("F0") + "%)");
            }
            else {
                extraFactorStr.SetActive(false);
            }
        }

        // Attack speed is always listed; range, spear multi-attack, critical, stun and extra exp
        // lines appear only when positive or applicable.
        descStr = descStr + MyUtils.getString("S_ATTACK_SPEED") + ": " + MyUtils.getPercentageValueStr(wep.r_attackSpeed) + "\n";

        if (wep.attackRange > 0) {
            descStr = descStr + MyUtils.getString("S_ATTACK_RANGE") + ": " + wep.attackRange + "\n";
        }

        if (wep.type == Weapon.Type.Spear) {
            // Every spear gets the multi-attack line with the fixed argument 2.
            descStr = descStr + MyUtils.getString("S_MULTI_ATTACK", 2) + "\n";
        }

        if (wep.r_criticalChance > 0) {
            descStr = descStr + MyUtils.getString("S_ATTR_CRITICAL_HIT_CHANCE") + ": " + MyUtils.getPercentageValueStr(wep.r_criticalChance) + "\n";
        }

        if (wep.r_stunChance > 0) {
            descStr = descStr + MyUtils.getString("S_ATTR_STUN_CHANCE") + ": " + MyUtils.getPercentageValueStr(wep.r_stunChance) + "\n";
        }

        if (wep.r_extraExp > 0) {
            descStr = descStr + MyUtils.getString("S_ATTR_EXTRA_EXP") + ": " + MyUtils.getPercentageValueStr(wep.r_extraExp) + "\n";
        }

        // Base stats and then extra attributes follow the weapon-specific lines.
        descStr = appendBaseAttrDesc(descStr);
        descStr = appendAdditionalAttrDesc(descStr);

        // Each line builder ends with a newline, so this removes only the final one; a string of
        // one character or less is left as it is.
        if (descStr.Length > 1) {
            descStr = descStr.Substring(0, descStr.Length - 1); // skip the last \n
        }

        MyUtils.changeText(descVal, descStr);
        return descStr;
    }

    /// <summary>
    /// Same structure as the weapon builder for armor: quality line and extra factor label for
    /// non-prototypes, then optional armor lines, base stats and extra attributes, with the
    /// trailing newline trimmed.
    /// </summary>
    protected string showArmorDesc(Armor arm) {
        string descStr = string.Empty;

        if (arm.bPrototype == false) {
            float q = (arm.mainAttrFactor + arm.extraFactor) * 100;
            descStr = descStr + MyUtils.getString("S_QUALITY") + ": " + (Mathf.RoundToInt(q).ToString("F0")) + "%\n";
            MyUtils.changeText(descVal, descStr);

            if (arm.extraFactor > 0) {
                extraFactorStr.SetActive(true);
                float actualWidth = MyUtils.getActualWidth(descVal);
                Vector3 pos = descVal.transform.localPosition;
                pos.x += actualWidth + 10;
                extraFactorStr.transform.localPosition = pos;

                MyUtils.changeText(extraFactorStr, "(+" + ((arm.extraFactor) * 100).ToString("F0") + "%)");
            }
            else {
                extraFactorStr.SetActive(false);
            }
        }

        if (arm.r_moveSpeed > 0) {
            // Only the move speed line carries the prefix from getExtraPrefix.
            descStr = descStr + getExtraPrefix() + MyUtils.getString("S_ATTR_MOVE_SPEED") + ": " + MyUtils.getPercentageValueStr(arm.r_moveSpeed) + "\n";
        }

        if (arm.r_extraExp > 0) {
            descStr = descStr + MyUtils.getString("S_ATTR_EXTRA_EXP") + ": " + MyUtils.getPercentageValueStr(arm.r_extraExp) + "\n";
        }

        if (arm.regenHp > 0) {
            descStr = descStr + MyUtils.getString("S_ATTR_REGEN_HP") + ": " + arm.regenHp + "\n";
        }

        if (arm.regenMp > 0) {
            descStr = descStr + MyUtils.getString("S_ATTR_REGEN_MP") + ": " + arm.regenMp + "\n";
        }

        if (arm.r_stunResist > 0) {
            descStr = descStr + MyUtils.getString("S_ATTR_STUN_RESIST_CHANCE") + ": " + MyUtils.getPercentageValueStr(arm.r_stunResist) + "\n";
        }

        descStr = appendBaseAttrDesc(descStr);
        descStr = appendAdditionalAttrDesc(descStr);

        if (descStr.Length > 1) {
            descStr = descStr.Substring(0, descStr.Length - 1); // skip the last \n
        }

        MyUtils.changeText(descVal, descStr);
        return descStr;
    }
    
    /// <summary>
    /// Potion description: quality line, effect time, base stats, then each positive combat bonus
    /// and each special flag. Unlike weapons and armor it does not append the extra attribute
    /// dictionary.
    /// </summary>
    protected string showPotionDesc(Potion pt) {
        string descStr = string.Empty;

        if (pt.bPrototype == false) {
            float q = (pt.mainAttrFactor + pt.extraFactor) * 100;
            descStr = descStr + MyUtils.getString("S_QUALITY") + ": " + (Mathf.RoundToInt(q).ToString("F0")) + "%\n";
            MyUtils.changeText(descVal, descStr);

            if (pt.extraFactor > 0) {
                extraFactorStr.SetActive(true);
                float actualWidth = MyUtils.getActualWidth(descVal);
                Vector3 pos = descVal.transform.localPosition;
                pos.x += actualWidth + 10;
                extraFactorStr.transform.localPosition = pos;

                MyUtils.changeText(extraFactorStr, "(+" + ((pt.extraFactor) * 100).ToString("F0") + "%)");
            }
            else {
                extraFactorStr.SetActive(false);
            }
        }

        if (pt.effectTime > 0) {
            // Effect time goes through the localized seconds format with the number as its
            // argument.
            descStr = descStr + MyUtils.getString("S_EFFECT_TIME") + ": " + MyUtils.getString("S_SECONDS", pt.effectTime) + "\n";
        }

        // Base stats land here, after effect time, and use the restore wording because the item is
        // a potion.
        descStr = appendBaseAttrDesc(descStr);

        if (pt.dmg > 0) {
            descStr = descStr + MyUtils.getString("S_INCR_DMG") + ": " + pt.dmg + "\n";
        }
        if (pt.r_accuracy > 0) {
            descStr = descStr + MyUtils.getString("S_INCR_ACCURACY") + ": " + MyUtils.getPercentageValueStr(pt.r_accuracy) + "\n";
        }
        if (pt.r_criticalChance > 0) {
            descStr = descStr + MyUtils.getString("S_INCR_CRITICAL_HIT") + ": " + MyUtils.getPercentageValueStr(pt.r_criticalChance) + "\n";
        }
        if (pt.ac > 0) {
            descStr = descStr + MyUtils.getString("S_INCR_AC") + ": " + pt.ac + "\n";
        }
        if (pt.r_dodgeChance > 0) {
            descStr = descStr + MyUtils.getString("S_INCR_DODGE") + ": " + MyUtils.getPercentageValueStr(pt.r_dodgeChance) + "\n";
        }
        if (pt.r_fireResist > 0) {
            descStr = descStr + MyUtils.getString("S_INCR_FIRE_RESIST") + ": " + MyUtils.getPercentageValueStr(pt.r_fireResist) + "\n";
        }
        if (pt.r_iceResist > 0) {
            descStr = descStr + MyUtils.getString("S_INCR_ICE_RESIST") + ": " + MyUtils.getPercentageValueStr(pt.r_iceResist) + "\n";
        }
        if (pt.r_lightningResist > 0) {
            descStr = descStr + MyUtils.getString("S_INCR_LIGHTNING_RESIST") + ": " + MyUtils.getPercentageValueStr(pt.r_lightningResist) + "\n";
        }
        if (pt.r_poisonResist > 0) {
            descStr = descStr + MyUtils.getString("S_INCR_POISON_RESIST") + ": " + MyUtils.getPercentageValueStr(pt.r_poisonResist) + "\n";
        }

        if (pt.bResurrect) {
            descStr = descStr + MyUtils.getString("S_POTION_RESURRECT_DESC") + "\n";
        }
        if (pt.bTransform) {
            descStr = descStr + MyUtils.getString("S_POTION_TRANSFORM_DESC") + "\n";
        }
        if (pt.bGiant) {
            descStr = descStr + MyUtils.getString("S_POTION_GIANT_DESC") + "\n";
        }

        if (pt.regenHp > 0) {
            descStr = descStr + MyUtils.getString("S_ATTR_REGEN_HP") + ": " + pt.regenHp + "\n";
        }

        if (pt.regenMp > 0) {
            descStr = descStr + MyUtils.getString("S_ATTR_REGEN_MP") + ": " + pt.regenMp + "\n";
        }

        if (descStr.Length > 1) {
            descStr = descStr.Substring(0, descStr.Length - 1); // skip the last \n
        }

        MyUtils.changeText(descVal, descStr);
        return descStr;
    }

    /// <summary>
    /// Empties the description text and removes price rows found under descContent.
    /// </summary>
    protected void clearDescription() {
        MyUtils.changeText(descVal, string.Empty);
        clearPricePanels();
    }

    /// <summary>
    /// Replaces the children of gobj with star icons, one star per two capacity points and a half
    /// star for an odd remainder, so capacity 5 gives three icons with the last one half. Icons are
    /// 16 × 16 placed 17 units apart from x 6, landing at 6, 23 and 40 with a 1-unit gap.
    /// </summary>
    protected void showStars(GameObject gobj) {
        // All existing children are removed, so gobj should hold nothing but stars.
        MyUtils.removeAllChildren(gobj);

        int totalAttrCnt = item.getAttrConsumedCapacity();
        int showCnt = totalAttrCnt / 2;
        bool bHalf = false;
        if (totalAttrCnt % 2 == 1) {
            showCnt++;
        	bHalf = true;
        }
        for (int i = 0; i < showCnt; i++) {
            string fileName = "icon_star";
            if (i == showCnt-1 && bHalf) {
                fileName = "icon_star_half";
            }
            GameObject star = MyUtils.createImageGameObject(fileName);
            star.name = "star icon";
            star.transform.SetParent(gobj.transform);
            star.transform.localScale = new Vector2(1, 1);
            // Every star gets the same light red tint.
            MyUtils.setColor(star, new Color32(255, 128, 128, 255));

            RectTransform rect = star.GetComponent<RectTransform>();
            rect.sizeDelta = new Vector2(16, 16);
            rect.pivot = new Vector2(0, 0.5f);
            rect.anchorMin = new Vector2(0, 0.5f);
            rect.anchorMax = new Vector2(0, 0.5f);
            rect.SetLeftTopPosition(new Vector2(6+i*17, -3));
        }
    }

    protected void clearStars(GameObject gobj) {
        MyUtils.removeAllChildren(gobj);
    }

    /// <summary>
    /// Sets the description label and content to height descH and moves the top of descPanel to a
    /// fixed offset: prototypes use -420 with an attribute panel or -310 without, other items -260
    /// or -150, and bSmallSize adds 35, so a non-prototype weapon in the small layout gets -225. It
    /// reads item.bPrototype, so it must run only with a non-null item.
    /// </summary>
    protected virtual void adjustContentHeight(float descH) {
        if (descVal != null && descPanel != null && descContent != null) {
            RectTransform rect = null;

            rect = descVal.GetComponent<RectTransform>();
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, descH);

            // activeInHierarchy reflects the panels toggled earlier in show, and is false whenever
            // a parent is inactive.
            bool hasExtraPanel = attackAttrPanel.activeInHierarchy || defendAttrPanel.activeInHierarchy;

            float anchorY = 0;
            if (item.bPrototype) {
                anchorY = hasExtraPanel ? -420 : -310;
            } else {
                anchorY = hasExtraPanel ? -260 : -150;
            }
            if (bSmallSize) {
                anchorY += 35;
            }

            rect = descPanel.GetComponent<RectTransform>();
            rect.offsetMax = new Vector2(rect.offsetMax.x, anchorY);

            rect = descContent.GetComponent<RectTransform>();
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, descH);
        }
        else {
            MyUtils.log("some variables are missing");
        }
    }

    /// <summary>
    /// In the tutorial, closing is refused with a disabled-UI message only during the
    /// pick-equipment-to-upgrade step; other tutorial steps close normally. Outside the tutorial,
    /// closing a PickForRecommend dialog also hides the equipped item info.
    /// </summary>
    public override void doClose(AnimationMode animMode = AnimationMode.Unknown) {
        GameScene gameScene = GameScene.instance;
        if (gameScene != null) {
            if (gameScene.bTutorialEnabled) {
                int tutorialState = gameScene.getTutorialState();
                // just return since it's not allowed to close the dialog
                if (tutorialState == (int)Const.TutorialState.PromptToPickEquipmentToUpgrade) {
                    gameScene.showDisableUIMsg();
                    return;
                }
            }
            else {
                if (mode == Mode.PickForRecommend) {
                    gameScene.hideEquippedItemInfo();
                }
            }
        }

        base.doClose(animMode);
    }

    /// <summary>
    /// Enchants only outside the tutorial and while consumed attribute capacity is below 10. Checks
    /// run in order, potion, owner money against getEnchantCost, recipe learned; the first failure
    /// alerts with the error sound, and only when all pass does GameScene open the enchant dialog.
    /// An item with no owner counts as unaffordable.
    /// </summary>
    public void doEnchant() {
        GameScene gameScene = GameScene.instance;
        if (gameScene != null && gameScene.bTutorialEnabled) {
            gameScene.showDisableUIMsg();
            return;
        }

        if (gameScene != null) {
            int totalAttrCnt = item.getAttrConsumedCapacity();
            if (totalAttrCnt < 10) {
                int enchantCost = item.getEnchantCost(ItemAttr.Type.Unknown);
                bool bLearned = item.isLearnedPrototype();
                bool bAffordable = item.owner != null && item.owner.tmpMoney >= enchantCost;
                if (item.isPotion) {
                    this.scene.alert("S_ALERT_ITEM_CANNOT_BE_ENCHANTED");
                    SoundManager.playError();
                }
                else if (bAffordable == false) {
                    this.scene.alert("S_ALERT_MONSTER_CANNOT_AFFORD");
                    SoundManager.playError();
                }
                else if (bLearned == false) {
                    this.scene.alert("S_ALERT_ITEM_RECIPE_IS_LOCKED");
                    SoundManager.playError();
                }
                else {
                    gameScene.showEnchantItemDlg(item);
                }
            }
            else {
                this.scene.alert("S_ALERT_ITEM_CANNOT_BE_ENCHANTED");
                SoundManager.playError();
            }
        }
        else {
            MyUtils.logWarning("there is not in GameScene.");
        }
    }

    /// <summary>
    /// Compares whole tenths by integer division: durability 95 with max 100 gives 9 &lt; 10 and
    /// starts the repair, while 100 with 100 gives 10 &lt; 10 and alerts. The repair is handed to
    /// the player's employee and the monster info panel closes; this handler has no tutorial check.
    /// </summary>
    public void doRepair() {
        GameScene gameScene = GameScene.instance;
        if (gameScene != null) {
            if (item.durability/10 < item.maxDurability/10) {
                Player player = scene.getPlayer();
                player.employee.readyToRepairItems(item);
                GameScene.instance.hideMonsterInfo();
            }
            else {
                this.scene.alert("S_ALERT_ITEM_CANNOT_BE_REPAIRED");
                SoundManager.playError();
            }
        }
        else {
            MyUtils.logWarning("there is not in GameScene.");
        }
    }

    /// <summary>
    /// Offered while max durability in tenths is under 999 and the owner's tmpMoney covers
    /// getAdvanceRepairCost(). The confirm dialog carries a transparent 500 × 40 panel with the
    /// gold amount from getAdvanceRepairCost(true) at x 50 and 5 gems at x 300, and runs
    /// confirmedIncrMaxDur on acceptance.
    /// </summary>
    public void doAdvanceRepair() {
        GameScene gameScene = GameScene.instance;
        if (gameScene != null) {
            if (item.maxDurability/10 < 999) {
                int cost = item.getAdvanceRepairCost();
                if (item.owner != null && item.owner.tmpMoney >= cost) {
                    GameObject panel = null;
                    float panelWidth = 500;
                    float panelHeight = 40;
                    panel = MyUtils.createUIPanel(MyColor.transparent);
                    panel.SetSize(new Vector2(panelWidth, panelHeight));

                    // in case there are more than 2 fields
                    float x = 0;
                    float y = 0;
                    int goldCost = item.getAdvanceRepairCost(true);
                    Sprite sprite = MyUtils.getSpriteFromSheet("icon_gold");
                    string valStr = goldCost.ToString();
                    GameObject block = MyUtils.createImageTextPanel("Consume Gold Block", panelHeight, sprite, valStr);
                    block.transform.SetParent(panel.transform);
                    x = 50;
                    block.transform.localPosition = new Vector2(x, y);

                    sprite = MyUtils.getSpriteFromSheet("icon_gem");
                    // The gem amount shown here must match gemCost in confirmedIncrMaxDur, which
                    // does the actual check.
                    valStr = 5.ToString();
                    block = MyUtils.createImageTextPanel("Consume Gem Block", panelHeight, sprite, valStr);
                    block.transform.SetParent(panel.transform);
                    x = 300;
                    block.transform.localPosition = new Vector2(x, y);

                    this.scene.confirm("S_CONFIRM_INCR_MAX_DUR", confirmedIncrMaxDur, null, null, null, panel);
                }
                else {
                    this.scene.alert("S_ALERT_MONSTER_CANNOT_AFFORD");
                    SoundManager.playError();
                }
            }
            else {
                this.scene.alert("S_ALERT_ITEM_CANNOT_BE_INCR_MAX_DURABILITY");
                SoundManager.playError();
            }
        }
        else {
            MyUtils.logWarning("there is not in GameScene.");
        }
    }

    /// <summary>
    /// Runs after confirmation and checks the player's money and gems against the gold cost and 5
    /// gems at that moment. The owner's monster sprite must target an AdvanceRepairer; the employee
    /// then gets that equipment and the item as an IncrMaxDurItem job, and monster info is hidden.
    /// Any other outcome only logs a warning.
    /// </summary>
    private void confirmedIncrMaxDur() {
        int requiredMoney = item.getAdvanceRepairCost(true);
        int gemCost = 5;
        if (GameData.instance.playerData.money < requiredMoney || GameData.instance.getGem() < gemCost) {
            scene.alert("S_ALERT_PLAYER_CANNOT_AFFORD");
            SoundManager.playError();
            return;
        }

        MonsterSprite sprite = GameScene.instance.findMonsterSpriteByData(item.owner);
        if (sprite != null) {
            EquipmentSprite equipSprite = sprite.getTargetEquipment();
            if (equipSprite != null && equipSprite.dataobj.type == Equipment.Type.AdvanceRepairer) {
                Player player = scene.getPlayer();
                player.employee.setOperatingEquipment(equipSprite);
                player.employee.setCraftingItem(item, Const.CraftingItemType.IncrMaxDurItem);
                GameScene.instance.hideMonsterInfo();
            }
            else {
                logWarning("wrong target equipment!");
            }
        }
        else {
            logWarning("cannot find monster sprite!");
        }
    }

    /// <summary>
    /// Upgrades only outside the tutorial. Required level is ten times the item level, so a level 3
    /// item needs 30 for both the owner monster and the player. Checks run in order, non-potion
    /// below max level, owner money, recipe learned, owner level, player level; the first failure
    /// alerts, otherwise a confirm dialog lists the needed materials.
    /// </summary>
    public void doUpgrade() {
        GameScene gameScene = GameScene.instance;
        if (gameScene != null && gameScene.bTutorialEnabled) {
            gameScene.showDisableUIMsg();
            return;
        }

        if (gameScene != null) {

            int plLevRequire = item.level * 10;
            int plLev = GameData.instance.getPlayerLevel();
            int upgradeCost = item.getUpgradeCost();

            bool upgradeable = item.isPotion == false && item.level < item.getMaxLevel();
            // The recipe check looks up the prototype at level + 1, the level the item would
            // reach.
            bool bLearned = Item.isLearnedPrototype(item.kind, Item.getType(item), item.level+1);
            bool bAffordable = item.owner != null && item.owner.tmpMoney >= upgradeCost;
            bool bEquippable = item.owner != null && item.owner.level >= plLevRequire;
            bool bReady = plLev >= plLevRequire;
            
            if (upgradeable == false) {
                this.scene.alert("S_ALERT_ITEM_CANNOT_BE_UPGRADED");
                SoundManager.playError();
            }
            else if (bAffordable == false) {
                this.scene.alert("S_ALERT_MONSTER_CANNOT_AFFORD");
                SoundManager.playError();
            }
            else if (bLearned == false) {
                this.scene.alert("S_ALERT_ITEM_RECIPE_IS_LOCKED");
                SoundManager.playError();
            }
            else if (bEquippable == false) {
                this.scene.alert("S_ALERT_MONSTER_CANNOT_EQUIP_ITEM");
                SoundManager.playError();
            }
            else if (bReady == false) {
                this.scene.alert("S_ALERT_PLAYER_LEVEL_IS_NOT_ENOUGH_TO_MAKE_ITEM");
                SoundManager.playError();
            }
            else {
                GameObject panel = null;
                Dictionary<ItemMaterial.Type, int> dic = item.getMaterialsForUpgrade();
                if (dic != null) {
                    int typeCnt = dic.Keys.Count;
                    float panelHeight = 40;
                    panel = MyUtils.createUIPanel(MyColor.transparent);
                    // in case there are more than 4 fields
                    int cnt = 0;
                    float x;
                    float y;
                    float curX = 0;
                    // Material blocks are laid left to right, each at the running x and followed
                    // by a 10-unit gap; blocks 80 and 60 wide land at 0 and 90 and make the panel
                    // 160 wide, trailing gap included.
                    foreach (ItemMaterial.Type mtrlType in dic.Keys) {
                        x = 0;
                        y = 0;
                        float gap2Prev = 10;
                        int val = dic[mtrlType];
                        string filename = ItemMaterial.getSpriteFilenameByType(mtrlType);
                        Sprite sprite = MyUtils.getSpriteFromSheet(filename);
                        string valStr = val.ToString();
                        GameObject block = MyUtils.createImageTextPanel("Material Block", panelHeight, sprite, valStr);
                        float width = MyUtils.getBoundarySize(block).x;
                        x = curX;
                        block.transform.SetParent(panel.transform);
                        block.transform.localPosition = new Vector2(x, y);
                        block.SetActive(true);
                        curX += width + gap2Prev;
                        cnt++;
                    }

                    float panelWidth = curX;
                    panel.SetSize(new Vector2(panelWidth, panelHeight));
                }

                // When getMaterialsForUpgrade returns null the confirm dialog receives no panel.
                this.scene.confirm("S_CONFIRM_UPGRADE_ITEM", confirmedUpgrade, null, null, null, panel);
            }
        }
    }


    /// <summary>
    /// Confirm callback: rereads the required materials and compares them with stored amounts,
    /// stopping at the first shortfall. With enough materials the owner's monster sprite must
    /// target an Upgrader, which is handed to the employee with the item as an UpgradingItem job; a
    /// missing owner, missing sprite or wrong equipment only logs.
    /// </summary>
    void confirmedUpgrade() {
        bool bHasEnoughMaterials = true;
        Dictionary<ItemMaterial.Type, int> dic = item.getMaterialsForUpgrade();
        foreach (ItemMaterial.Type mtrlType in dic.Keys) {
            int val = dic[mtrlType];
            int storeVal = GameData.instance.getMaterialNumber(mtrlType);
            if (storeVal < val) {
                this.scene.alert("S_ALERT_MATERIALS_ARE_NOT_ENOUGH");
                SoundManager.playError();
                bHasEnoughMaterials = false;
                break;
            }
        }
        if (bHasEnoughMaterials) {
            if (item.owner != null) {
                MonsterSprite sprite = GameScene.instance.findMonsterSpriteByData(item.owner);
                if (sprite != null) {
                    EquipmentSprite equipSprite = sprite.getTargetEquipment();
                    if (equipSprite != null && equipSprite.dataobj.type == Equipment.Type.Upgrader) {
                        Player player = scene.getPlayer();
                        player.employee.setOperatingEquipment(equipSprite);
                        player.employee.setCraftingItem(item, Const.CraftingItemType.UpgradingItem);
                        GameScene.instance.hideMonsterInfo();
                    }
                    else {
                        logWarning("wrong target equipment!");
                    }
                }
                else {
                    logWarning("cannot find monster sprite!");
                }
            }
            else {
                logWarning("cannot find item owner!");
            }
        }
        else {
            this.scene.alert("S_ALERT_MATERIALS_ARE_NOT_ENOUGH");
            SoundManager.playError();
        }
    }

    /// <summary>
    /// Outside the tutorial, passes the item back to GameScene.didChooseItem for the picking modes.
    /// </summary>
    public void doChoose() {
        GameScene gameScene = GameScene.instance;
        if (gameScene != null && gameScene.bTutorialEnabled) {
            gameScene.showDisableUIMsg();
            return;
        }

        if (gameScene != null) {
            gameScene.didChooseItem(item);
        }
        else {
            MyUtils.logWarning("this is not in GameScene.");
            SoundManager.playError();
        }
    }

    /// <summary>
    /// Hides the dialog only when arrangeItemIntoChest reports success, so a failed move keeps the
    /// item on screen.
    /// </summary>
    public void doPutChest() {
        GameScene gameScene = GameScene.instance;
        if (gameScene != null) {
            bool bOK = gameScene.arrangeItemIntoChest(item, true);
            if (bOK) {
                hide();
            }
        }
        else {
            MyUtils.logWarning("there is not in GameScene.");
        }
    }

    /// <summary>
    /// Unlike doPutChest, hides the dialog whatever the rack move does and even outside GameScene.
    /// </summary>
    public void doPutRack() {
        GameScene gameScene = GameScene.instance;
        if (gameScene != null) {
            gameScene.arrangeItemIntoRack(item, true);
        }
        else {
            MyUtils.logWarning("there is not in GameScene.");
        }

        hide();
    }

    /// <summary>
    /// Asks for confirmation before discarding; confirmedDiscard does the removal.
    /// </summary>
    public void doDiscard() {
        GameScene gameScene = GameScene.instance;
        if (gameScene != null && gameScene.bTutorialEnabled) {
            gameScene.showDisableUIMsg();
            return;
        }

        if (gameScene != null) {
            scene.confirm("S_CONFIRM_DISCARD_ITEM", confirmedDiscard);
        }
        else {
            MyUtils.logWarning("there is not in GameScene.");
        }
    }

    /// <summary>
    /// The tutorial check is repeated when the confirmation arrives, before anything is removed.
    /// </summary>
    void confirmedDiscard() {
        GameScene gameScene = GameScene.instance;
        if (gameScene != null && gameScene.bTutorialEnabled) {
            gameScene.showDisableUIMsg();
            return;
        }

        if (gameScene != null) {
            // remove item from rack data object and then update rack sprite display
            if (item.rack != null) {
                item.rack.removeItem(item);

                RackSprite sprite = gameScene.findRackSpriteByData(item.rack);
                if (sprite != null) {
                    sprite.updateDisplay();
                }

                // The item list dialog is rebuilt for the found rack sprite only when it is open,
                // so it drops the removed item.
                if (gameScene.itemListDlg.isVisible()) {
                    gameScene.showItemListDlg(sprite);
                }
            }
            else {
                logWarning("there is no parent rack object!");
            }

            // The discard sound and hide run even when the item had no rack.
            SoundManager.play("discard_item");
            hide();
        }
        else {
            MyUtils.logWarning("there is not in GameScene.");
        }
    }

    /// <summary>
    /// Starts inline renaming unless buttons are disabled, the mode is a picking mode or a drag is
    /// in progress. Only non-prototype, non-potion items with no owner or a customer owner may be
    /// renamed; others get a growl. The label is swapped for a focused input field prefilled with
    /// the current name.
    /// </summary>
    public void doRename() {
        if (isAbleToClickButton() == false) {
            logWarning("GUI is disabled!");
            return;
        }
        if (mode == Mode.PickForRecommend ||
            mode == Mode.PickForTransformAdditive || mode == Mode.PickForTransformTarget) {
            return;
        }
        if (isActuallyDragging()) {
            return;
        }

        if (GameScene.instance != null && item != null) {
            bool bValid = item.bPrototype == false && item.kind != Item.Kind.Potion;
            if (bValid) {
                bValid = item.owner == null || (item.owner != null && item.owner.bCustomer);
            }

            if (bValid) {
                string nameText = lblName.GetComponent<Text>().text;

                lblName.SetActive(false);
                inputerName.SetActive(true);
                // Focus moves to the input field so typing goes there at once.
                EventSystem.current.SetSelectedGameObject(inputerName);
                btnDoneRename.SetActive(true);
                // Hidden so the dialog cannot close mid-rename; showDisplayName shows it again.
                btnClose.SetActive(false);

                InputField field = inputerName.GetComponent<InputField>();
                field.text = nameText;
            }
            else {
                Singleton<GameManager>.Instance.getCurrScene().growl("S_GROWL_RENAME_ITEM_DISABLED");
                SoundManager.playError();
            }
        }
        else {
        }
    }

    /// <summary>
    /// Stores the trimmed input as the custom name, saving an empty result as null rather than an
    /// empty string, then redraws the name, which also hides the input and restores the close
    /// button. The field is emptied for the next rename.
    /// </summary>
    public void doFinishRename() {
        InputField field = inputerName.GetComponent<InputField>();
        string nameText = field.text.Trim();
        if (string.IsNullOrEmpty(nameText)) {
            nameText = null;
        }

        item.displayName = nameText;
        showDisplayName();
        field.text = string.Empty;

        if (GameScene.instance != null) {
            if (item.kind == Item.Kind.Weapon) {
                // why update monster list? because custom name will be displayed in monster sprite
                GameScene.instance.updateMonsterListDialog();
            }
        }
    }

    /// <summary>
    /// Draws the item's name in a color from quality for potions and from attribute count for other
    /// items, and leaves rename state: input field and done button hidden, close button shown.
    /// </summary>
    private void showDisplayName() {
        // set Name
        if (lblName != null) {
            MyUtils.changeText(lblName, item.getName());

            Color color;
            if (item.kind == Item.Kind.Potion) {
                color = item.getColorByQuality();
            } else {
                color = item.getColorByAttrCount();
            }
            MyUtils.setColor(lblName, color);
            lblName.SetActive(true);
        }

        if (inputerName != null) {
            inputerName.SetActive(false);
        }
        if (btnDoneRename != null) {
            btnDoneRename.SetActive(false);
        }
        if (btnClose != null) {
            btnClose.SetActive(true);
        }
    }

    /// <summary>
    /// Starts the shine effect on the picture; stopShineItemPicture ends it, and hide calls that
    /// automatically.
    /// </summary>
    public void shineItemPicture() {
        MyUtils.shineObject(picture, 0.03f, 1);
    }

    /// <summary>
    /// Stops every coroutine on the picture and clears its material override, ending a shine
    /// started by shineItemPicture.
    /// </summary>
    public void stopShineItemPicture() {
        MyUtils.stopAllCoroutines(picture);
        MyUtils.changeMaterial(picture, null);
    }

    /// <summary>
    /// Opens the attribute dialog for the item, ignored when the tap ends a drag.
    /// </summary>
    public void doViewAdditionAttrs() {
        if (isActuallyDragging() == false) {
            log("show item attrs dialog...");
            scene.showItemAttrsDlg(item);
        }
    }

    /// <summary>
    /// Toggles not-for-sale, then refreshes the rack button, the toggle icon and, when open, the
    /// item's block in the item list dialog. A growl appears only when the item becomes not for
    /// sale.
    /// </summary>
    public void doSwitchForSaleStatus() {
        SoundManager.playClickButton();

        item.bNotForSale = !item.bNotForSale;

        updatePutRackButton();
        updateNotForSaleButton();

        if (item.bNotForSale) {
            scene.growl("S_GROWL_ITEM_IS_NOT_FOR_SALE");
        }

        // update status label in operation panel
        if (GameScene.instance.itemListDlg.isVisible()) {
            GameScene.instance.itemListDlg.updateItemBlock(item);
        }
    }

    /// <summary>
    /// A not-for-sale item cannot be put on a rack, so the rack button is disabled, and it is
    /// enabled again once the item is for sale.
    /// </summary>
    private void updatePutRackButton() {
        if (item.bNotForSale) {
            MyUtils.disableButton(btnPutRack, false, "Image");
        }
        else {
            MyUtils.enableButton(btnPutRack, false, "Image");
        }
    }

    /// <summary>
    /// The icon shows the action the next press takes: set-for-sale while the item is not for sale,
    /// not-for-sale otherwise.
    /// </summary>
    private void updateNotForSaleButton() {
        string fileName = item.bNotForSale ? "btn_set_for_sale" : "btn_not_for_sale";
        Transform target = btnSwitchNotForSale.transform.Find("Image");
        Sprite sprite = MyUtils.getSpriteFromSheet(fileName);
        MyUtils.changeSprite(target, sprite);
    }

    /// <summary>
    /// Lets other code ask which mode the dialog was last shown in.
    /// </summary>
    public bool isMode(Mode aMode) {
        return mode == aMode;
    }
}
