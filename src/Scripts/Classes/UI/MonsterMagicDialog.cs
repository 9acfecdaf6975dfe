/*
 * Lists a monster's magics as a vertical stack of blocks cloned from a hidden template, one block
 * per entry in the monster's magic table, sorted by type. show clears the panel, builds the blocks
 * and sizes the scroll content. createMagicBlock fills each block and calls updateCD, which asks
 * the adventure scene's sprite for this monster how much cooldown remains and shades the icon to
 * match. Each block keeps its magic type as an integer custom value, which doSelectMagicBlock
 * reads back on a tap to look up the level and alert the description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MonsterMagicDialog : MyDialog
{
    public GameObject viewport;
    /// <summary>
    /// Set by show and read later by the cooldown lookup and doSelectMagicBlock, so a block tap
    /// relies on show having run first.
    /// </summary>
    private Monster monster;
    private float totalHeight;

    public MonsterMagicDialog() : base()
    {
    }

    protected override void Start()
    {
        base.Start();

        // The template stays hidden; only the clones made in createMagicBlock are shown.
        templateBlock.SetActive(false);

        MyUtils.changeText(lblTitle, MyUtils.getString("S_MAGIC_LIST_DLG_TITLE"));
    }

    ////////////////////////////////////////////////////////////////////////////////

    public bool show(Monster m, MyScene scene)
    {
        if (m == null)
        {
            MyUtils.logWarning("!!!!!!! there is no monster object!");
            return false;
        }

        // The monster and scene are stored only after the base dialog agrees to open, so a refused
        // show leaves the previous state as it was.
        if (!base.show(MyDialog.AnimationMode.Slide))
        {
            return false;
        }

        monster = m;
        this.scene = scene;

        // Clearing the old blocks and resetting position and size lets the dialog reopen for
        // another monster without stale rows or scroll offset.
        MyUtils.removeAllChildren(displayPanel);
        displayPanel.transform.localPosition = new Vector2(0f, 0f);
        RectTransform rt = displayPanel.GetComponent<RectTransform>();
        rt.sizeDelta = new Vector2(0f, 0f);

        List<Magic.Type> types = monster.magics.Keys.ToList();
        // Sorting the keys gives a stable order by the enum's underlying values, not dictionary
        // order.
        types.Sort();
        int index = 0;
        totalHeight = 0f;
        float padding = 7f;
        float blockHeight = 0f;

        foreach (Magic.Type type in types)
        {
            int level = monster.magics[type];
            GameObject block = createMagicBlock(type, level);
            
            blockHeight = MyUtils.getBoundarySize(block).y;
            // Each block sits one step below the previous one; with height 50 and padding 7 the
            // offsets are 0, -57 and -114.
            block.transform.localPosition = new Vector2(0f, index * -(blockHeight + padding));
            index++;
        }

        // Uses the last block's height for every row, plus 3; three rows of 50 give 3*57+3 = 174,
        // and an empty table gives 3.
        totalHeight = index * (blockHeight + padding) + 3f;

        setContentHeight(totalHeight);
        
        return true;
    }

    private GameObject createMagicBlock(Magic.Type type, int level)
    {
        GameObject block = Instantiate(templateBlock) as GameObject;
        block.name = "magic block";
        block.transform.SetParent(displayPanel.transform);
        block.transform.localScale = new Vector2(1f, 1f);
        block.SetActive(true);

        Magic m = Magic.getInstance(type, level);

        // update cust value
        MyObject custVal = block.GetComponent<MyObject>();
        // Stored so doSelectMagicBlock can cast it back to the magic type.
        custVal.custValue = (int)type;
        
        // update icon
        GameObject icon = block.transform.Find("Icon").gameObject;
        string iconName = m.getIconName();
        Sprite iconSprite = MyUtils.getSpriteFromSheet(iconName);
        MyUtils.changeSprite(icon, iconSprite);
        updateCD(block, type);

        // update name
        GameObject name = block.transform.Find("Name").gameObject;
        MyUtils.changeText(name, m.name);

        // update field and value
        GameObject levelField = block.transform.Find("Level Field").gameObject;
        MyUtils.changeText(levelField, MyUtils.getString("S_LEVEL") + ": ");
        // The value label is moved to start where the label text actually ends, so it follows the
        // localized label's width.
        float offsetX = MyUtils.getActualWidth(levelField);

        GameObject levelValue = block.transform.Find("Level Value").gameObject;
        MyUtils.changeText(levelValue, m.level.ToString());
        Vector3 pos = levelValue.transform.localPosition;
        pos.x = (float)(levelField.transform.localPosition.x + offsetX);
        levelValue.transform.localPosition = pos;

        GameObject manaCostField = block.transform.Find("Mana Cost Field").gameObject;
        MyUtils.changeText(manaCostField, MyUtils.getString("S_MP_COST") + ": ");
        offsetX = MyUtils.getActualWidth(manaCostField);

        GameObject manaCostValue = block.transform.Find("Mana Cost Value").gameObject;
        MyUtils.changeText(manaCostValue, m.getActualManaCost().ToString());
        pos = manaCostValue.transform.localPosition;
        pos.x = (float)(manaCostField.transform.localPosition.x + offsetX);
        manaCostValue.transform.localPosition = pos;

        GameObject cooldownValue = block.transform.Find("Cooldown Value").gameObject;
        MyUtils.changeText(cooldownValue, m.cooldown.ToString());

        return block;
    }

    private int getCDRemainTime(Magic.Type type)
    {
        // Returns 0 when there is no adventure scene or no sprite for this monster, which updateCD
        // treats as off cooldown.
        AdventureScene scene = AdventureScene.instance;
        if (scene != null)
        {
            MonsterSprite ms = scene.findMonsterSpriteByData(monster);

            if (ms != null)
            {
                return ms.getMagicCDRemainTime(type);
            }
        }
        
        return 0;
    }

    private void updateCD(GameObject block, Magic.Type type)
    {
        int remainTime = getCDRemainTime(type);
        int maxTime = Magic.getCooldown(type);

        Transform icon = block.transform.Find("Icon");
        GameObject cdMask = icon.Find("CD Mask").gameObject;
        GameObject cdRemaimTime = icon.Find("CD Remain Time").gameObject;

        if (remainTime > 0)
        {
            // The mask height follows the fraction left: 2 of 4 remaining on an 80-high icon gives
            // a 40-high mask.
            float percent = (float)remainTime / (float)maxTime;
            float newH = icon.GetHeight() * percent;

            cdMask.SetHeight(newH);
            log("########## updateCD-[" + type + "] remainTime: " + remainTime + ", maxTime: " + maxTime + ", percent: " + percent);
            
            MyUtils.changeText(cdRemaimTime, remainTime.ToString());

            cdMask.SetActive(true);
            cdRemaimTime.SetActive(true);
        }
        else
        {
            // With no cooldown left, both the mask and the countdown text are hidden.
            cdMask.SetActive(false);
            cdRemaimTime.SetActive(false);
        }
    }

    public void doSelectMagicBlock()
    {
        // The tapped block is the selected object; its MyObject value holds the type stored by
        // createMagicBlock.
        GameObject selectedObj = EventSystem.current.currentSelectedGameObject;
        
        if (selectedObj != null)
        {
            MyObject custVal = selectedObj.GetComponent<MyObject>();
            Magic.Type type = (Magic.Type)custVal.custValue;
            // The level comes from the current monster's table, not from the block.
            int level = monster.magics[type];
            Magic m = Magic.getInstance(type, level);
            string msg = m.getDescription();
            scene.alert(msg);
        }
    }
}
