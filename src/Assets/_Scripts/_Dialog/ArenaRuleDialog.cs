/*
 * Lists the arena's challenge rules as clickable blocks and passes the rule the player picks to
 * the arena scene. show rebuilds the list through initBlocks, which currently adds a single block
 * for the ranking rule. Each block stores the rule's numeric value in its "Value" text, and
 * doClickBlock parses it back into the enum before calling ArenaScene.didSelectRule.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ArenaRuleDialog : MyDialog {

    public ArenaRuleDialog() {
    } // end ArenaRuleDialog

    protected override void Awake() {
        base.Awake();

        templateBlock.SetActive(false);
    } // end Awake

    protected override void Start() {
        base.Start();

        string s = MyUtils.getString("S_ARENA_RULE_DLG_TITLE");
        MyUtils.changeText(lblTitle, s);
    } // end Start

    public override bool show(MyDialog.AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true) {
        bool result = base.show(mode, bPlaySoundEffect);
        if (result) {
            initBlocks();
        }
        return result;
    } // end show

    public void initBlocks() {
        float totalH = 0;
        
        MyUtils.removeAllChildren(displayPanel);
        
        float gap = 10;

        int index = 1;
        // create rule block
        totalH += createBlock(index++, ArenaChallenge.Rule.Ranking, gap);
        
        totalH -= gap;
        setContentHeight(totalH);
        
        // Scrolls the list back to the top whenever the blocks are rebuilt.
        displayPanel.transform.localPosition = new Vector2(0, 0);
    } // end initBlocks

    private float createBlock(int index, ArenaChallenge.Rule rule, float padding) {
        Vector2 blockSize = templateBlock.GetSize();
        float totalH = blockSize.y;

        string ruleName = ArenaChallenge.getRuleName(rule);
        string ruleDesc = ArenaChallenge.getRuleDescription(rule);

        // prepare general parameters
        float posX = 0;
        // Blocks are stacked downward by their 1-based index; with a 120-high template and a gap
        // of 10, block 2 goes to y -130.
        float posY = (index -1) * -(totalH + padding);
        
        // create block and set it's parent
        GameObject block = GameObject.Instantiate(templateBlock);
        block.name = "Rule " + index;
        block.transform.SetParent(displayPanel.transform);
        block.transform.localScale = new Vector2(1, 1);
        block.transform.localPosition = new Vector2(posX, posY);
        block.SetActive(true);
        
        // adjust panel's size 
        RectTransform blockrt = block.GetComponent<RectTransform>();
        blockrt.offsetMin = new Vector2(0, blockrt.offsetMin.y);
        blockrt.offsetMax = new Vector2(0, blockrt.offsetMax.y);

        // set the rule value
        Transform value = block.transform.Find("Value");
        // The enum's integer value is written as text so doClickBlock can parse it back into the
        // same rule.
        MyUtils.changeText(value, ((int)rule).ToString());

        // set the title
        Transform title = block.transform.Find("Title");
        MyUtils.changeText(title, ruleName);

        Transform desc = block.transform.Find("Desc");
        MyUtils.changeText(desc, ruleDesc);

        return totalH + padding;
    } // end createBlock

    public override void doClickBlock() {
        base.doClickBlock();

        // The clicked object is expected to be a rule block with a "Value" child.
        GameObject gameobj = EventSystem.current.currentSelectedGameObject;
        if (gameobj != null) {
            GameObject valueComp = gameobj.transform.Find("Value").gameObject;
            Text txtComp = valueComp.GetComponent<Text>();
            
            int run = 0;
            if (int.TryParse(txtComp.text, out run)) {
                ArenaScene sc = ArenaScene.instance;
                if (sc != null) {
                    // Casting back from the stored integer gives the rule the block was built for.
                    ArenaChallenge.Rule selectedRule = (ArenaChallenge.Rule)run;
                    sc.didSelectRule(selectedRule);
                } // end if
            } else {
                MyUtils.logWarning("cannot parse text to number");
            } // end if
        } else {
            MyUtils.logWarning("there is no selected game object");
        } // end if
    } // end doClickBlock

} // end ArenaRuleDialog
