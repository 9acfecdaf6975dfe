/*
 * Drives the dialog for upgrading an item maker. show stores the maker and fills the left, right
 * and bottom blocks with a label and icon. The left block is always production speed. The other
 * two depend on whether the maker is a weapon, armor or potion maker. It then slides the dialog
 * in. doSelectBlock reads the attribute from the clicked block and asks the scene to confirm with
 * a gold cost. On confirmation it hands the maker and attribute to
 * GameScene.instance.confirmedUpgradeMaker. show must run first, since doSelectBlock and its
 * callback read the maker it stored.
 */
using UnityEngine;
/*
 * 
 * 制造工具升级窗口
 * 
 * */
public class UpgradeItemMakerDialog : MyDialog
{
    /// <summary>
    /// Set only by show and read by doSelectBlock and the confirm callback, so it stays unset until
    /// show has run.
    /// </summary>
    private ItemMaker maker;

    public UpgradeItemMakerDialog()
    {
    }

    protected override void Start()
    {
        base.Start();
    }

    protected override void initText()
    {
        // Fills the inherited title label with the localized dialog title.
        MyUtils.changeText(lblTitle, MyUtils.getString("S_UPGADE_ITEM_MAKER_DLG_TITLE"));
    }

    public void show(ItemMaker aMaker)
    {
        maker = aMaker;
        // 填充数值
        gameObject.SetActive(true);

        Transform t;
        GameObject g_text;
        GameObject g_image;
        string text;
        Sprite sprite;

        // Blocks are found by child name under content, so a renamed "Left Block", "Text" or
        // "Image" makes Find return null and the next lookup fail.
        t = content.transform.Find("Left Block");
        g_text = t.Find("Text").gameObject;
        g_image = t.Find("Image").gameObject;
        text = MyUtils.getString("S_PRODUCTION_SPEED");
        sprite = MyUtils.getSpriteFromSheet("item_maker_attribute_production_speed");
        MyUtils.changeText(g_text, text);
        MyUtils.changeSprite(g_image, sprite);
        
        t = content.transform.Find("Right Block");
        g_text = t.Find("Text").gameObject;
        g_image = t.Find("Image").gameObject;
        // The chain matches only the three maker types. For any other type, text and sprite keep
        // the production-speed values set for the left block.
        if (maker.type == ItemMaker.Type.WeaponMaker)
        {
            text = MyUtils.getString("S_EPIC_WEAPON_CHANCE");
            sprite = MyUtils.getSpriteFromSheet("item_maker_attribute_epic_chance_weapon");
        }
        else if (maker.type == ItemMaker.Type.ArmorMaker)
        {
            text = MyUtils.getString("S_EPIC_ARMOR_CHANCE");
            sprite = MyUtils.getSpriteFromSheet("item_maker_attribute_epic_chance_armor");
        }
        else if (maker.type == ItemMaker.Type.PotionMaker)
        {
            text = MyUtils.getString("S_EPIC_POTION_CHANCE");
            sprite = MyUtils.getSpriteFromSheet("item_maker_attribute_epic_chance_potion");
        }
        MyUtils.changeText(g_text, text);
        MyUtils.changeSprite(g_image, sprite);

        t = content.transform.Find("Bottom Block");
        g_text = t.Find("Text").gameObject;
        g_image = t.Find("Image").gameObject;
        if (maker.type == ItemMaker.Type.WeaponMaker)
        {
            text = MyUtils.getString("S_EXTRA_WEAPON_QUALITY");
            sprite = MyUtils.getSpriteFromSheet("item_maker_attribute_extra_quality_weapon");
        }
        else if (maker.type == ItemMaker.Type.ArmorMaker)
        {
            text = MyUtils.getString("S_EXTRA_ARMOR_QUALITY");
            sprite = MyUtils.getSpriteFromSheet("item_maker_attribute_extra_quality_armor");
        }
        else if (maker.type == ItemMaker.Type.PotionMaker)
        {
            text = MyUtils.getString("S_EXTRA_POTION_QUALITY");
            sprite = MyUtils.getSpriteFromSheet("item_maker_attribute_extra_quality_potion");
        }
        MyUtils.changeText(g_text, text);
        MyUtils.changeSprite(g_image, sprite);

        // Shown only after all three blocks are filled, so the slide-in never displays stale
        // labels.
        base.show(AnimationMode.Slide, true);
    }

    public void doSelectBlock()
    {
        GameObject clickObject;
        MyCustValue custValue;
        ItemMaker.Attribute attr;
        string strAttr;
        string strValue;

        // The clicked block is taken from the current GUI selection. A click with no selection, or
        // on an object without MyCustValue, does nothing.
        clickObject = MyUtils.getSelectedGUI();
        if (clickObject != null)
        {
            custValue = clickObject.GetComponent<MyCustValue>();
            if (custValue != null)
            {
                // The block's num1 is cast straight to an attribute, so each block's MyCustValue
                // must hold the matching enum number.
                attr = (ItemMaker.Attribute)(custValue.num1);

                // Empty defaults let an unknown attribute fall through after the warning. The
                // confirmation still opens, with blank name and value.
                strAttr = string.Empty;
                strValue = string.Empty;
                switch (attr)
                {
                    case ItemMaker.Attribute.ProductionSpeed:
                        strAttr = MyUtils.getString("S_PRODUCTION_SPEED");
                        strValue = 25.ToString();
                        break;
                    case ItemMaker.Attribute.EpicItemChance:
                        if (maker.type == ItemMaker.Type.WeaponMaker)
                        {
                            strAttr = MyUtils.getString("S_EPIC_WEAPON_CHANCE");
                        }
                        else if (maker.type == ItemMaker.Type.ArmorMaker)
                        {
                            strAttr = MyUtils.getString("S_EPIC_ARMOR_CHANCE");
                        }
                        else if (maker.type == ItemMaker.Type.PotionMaker)
                        {
                            strAttr = MyUtils.getString("S_EPIC_POTION_CHANCE");
                        }
                        // "F0" rounds to no decimals, so 1.0f formats as "1", matching the plain
                        // integers used for the other two attributes.
                        strValue = 1.0f.ToString("F0");
                        break;
                    case ItemMaker.Attribute.ExtraQuality:
                        if (maker.type == ItemMaker.Type.WeaponMaker)
                        {
                            strAttr = MyUtils.getString("S_EXTRA_WEAPON_QUALITY");
                        }
                        else if (maker.type == ItemMaker.Type.ArmorMaker)
                        {
                            strAttr = MyUtils.getString("S_EXTRA_ARMOR_QUALITY");
                        }
                        else if (maker.type == ItemMaker.Type.PotionMaker)
                        {
                            strAttr = MyUtils.getString("S_EXTRA_POTION_QUALITY");
                        }
                        strValue = 5.ToString();
                        break;
                    default:
                        logWarning("wrong attribute value: " + custValue.num1);
                        break;
                }

                string message;
                Sprite sprite;
                string strCost;

                // The maker name, attribute label and value string fill the localized confirmation
                // template in that order.
                message = MyUtils.getString("S_CONFIRM_UPGRADE_ITEM_MAKER", maker.getName(), strAttr, strValue);
                sprite = MyUtils.getSpriteFromSheet("icon_gold");
                strCost = maker.getUpgradeCost().ToString();

                // The delegate captures maker and attr at click time. The upgrade reaches
                // GameScene only if the player confirms, and null is passed as the other handler.
                // The gold icon and the upgrade cost string label the confirm choice.
                scene.confirmCust(message,
                    delegate()
                    {
                        GameScene.instance.confirmedUpgradeMaker(maker, attr);
                    },
                    null,
                    sprite,
                    strCost,
                    50.0f);
            }
        }
    }
}
