/*
 * Lets the player choose one of 10 main background-music tracks. updateDisplay starts one
 * coroutine per track, and each coroutine waits a frame before it builds its block, stores the
 * 1-based track number in the block's MyCustValue and labels it. When the block at index 9 is
 * built, the content height is set for all 10. doSelectBlock reads the stored number from the
 * clicked block, saves it as the main track, plays it and updates the title to show the current
 * choice.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BGMDialog : MyDialog {

    public const int BGM_TOTAL = 10;
    
    public BGMDialog() {
    } // end BGMDialog
    
    protected override void Awake() {
        base.Awake();
        
        templateBlock.SetActive(false);
    } // end Awake

    public bool show() {
        bool result = base.show();
        if (result) {
            updateTitle();
            
            // reset position
            displayPanel.transform.localPosition = new Vector2(0, 0);
            updateDisplay();
        } // end if
        
        return false;
    } // end show

    public void updateDisplay(float interval = 0) {
        MyUtils.removeAllChildren(displayPanel);

        int index = 0;
        // All 10 coroutines start in this frame; each block is placed by its own index, so the
        // order in which they finish does not affect the layout.
        for (int i = 0; i < BGM_TOTAL; i++) {
            createBlock(index);
            index++;
        } // end for
    } // end updateDisplay

    private void updateTitle() {
        string s = MyUtils.getString("S_BGM") + ": " + UserPref.getBGMMainIndex();
        MyUtils.changeText(lblTitle, s);
    } // end updateTitle
    
    private void createBlock(int index) {
        StartCoroutine(_createBlock(index));
    } // end createBlock

    private IEnumerator _createBlock(int index) {
        yield return new WaitForSeconds(0);

        Vector2 panelSize = MyUtils.getBoundarySize(displayPanel);
        Vector2 blockSize = MyUtils.getBoundarySize(templateBlock);
        
        float gap = 10;
        Vector2 pos = Vector2.zero;

        GameObject block = GameObject.Instantiate(templateBlock);
        block.name = "BGM - " + (index + 1);
        block.transform.SetParent(displayPanel.transform);

        float x = 0;
        // Blocks stack downward; with an 80-high template, track 3 (index 2) sits at y -180.
        float y = -(blockSize.y + gap) * index;
        float scale = 1;
        
        block.transform.SetParent(displayPanel.transform);
        block.transform.localScale = new Vector2(scale, scale);
        block.transform.localPosition = new Vector2(x, y);
        block.SetActive(true);
        
        // set and store data
        MyCustValue myobj = block.GetComponent<MyCustValue>();
        // Tracks are numbered from 1, and this is the value doSelectBlock saves as the main BGM
        // index.
        myobj.num1 = index + 1;
        
        // set the name
        Transform nameobj = block.transform.Find("Text");
        MyUtils.changeText(nameobj, "BGM-" + (index + 1));
        
        // update the content height after the last block
        if (index == 9) {
            didFinishUpdateBlocks(blockSize.y, gap);
        }
    } // end _createBlock

    private void didFinishUpdateBlocks(float blockH, float gap) {
        // Ten blocks and the nine gaps between them; with 80-high blocks, 10 * 80 + 9 * 10 = 890.
        float contentH = BGM_TOTAL * blockH + (BGM_TOTAL - 1)* gap;
        setContentHeight(contentH); // update the size of content
    } // end didFinishUpdateBlocks

    public void doSelectBlock() {
        GameObject button = MyUtils.getSelectedGUI();
        if (button != null) {
            MyCustValue myobj = button.GetComponent<MyCustValue>();
            int bgmIndex = myobj.num1;

            // The choice is saved before playback, so playBGM_Main plays the newly chosen track,
            // and the title then shows the new number.
            UserPref.setBGMMainIndex(bgmIndex);
            SoundManager.playBGM_Main();

            updateTitle();
        } else {
            logWarning("there is no selected button!");
        } // end if
    } // end doSelectBlock



} // end BGMDialog
