/*
 * Shows the in-game day and clock as colored rich text, placed below one toolbar height, or two in
 * the game scene on non-PC layouts.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameTimeView : MonoBehaviour {
    public Text txtobj;
    private bool bInitSize = true;

    #region Unity Callback Methods

    void Start() {
        float y0 = 0;
        float grh = GameManager.getGeneralToolbarHeight();
        float pos = -grh;
        if (GameScene.instance != null && GameManager.isResolutionForPC() == false) {
            // On non-PC layouts in the game scene, the view sits a second toolbar height lower.
            pos -= grh;
        }
        Vector2 vpos = new Vector2(0, pos - y0);
        transform.localPosition = vpos;

        updateDisplay();
        this.gameObject.SetActive(true);
    }
    #endregion

    public void updateDisplay() {
        int sec = GameData.instance.gameElapsedSeconds;
        int day = GameData.instance.gameElapsedDays;
        // The clock string must end in a space plus two letters; "7:05 PM" gives type "PM" and str
        // "7:05".
        string s = MyUtils.getClockTimeString(sec, false, true);
        string type = s.Substring(s.Length - 2, 2);
        string str = s.Substring(0, s.Length - 3);
        str = "<color='#0ff'>" + str + "</color>";
        if (type == "AM") {
            str = MyUtils.getString("S_AM", str);
        }
        else if (type == "PM") {
            str = MyUtils.getString("S_PM", str);
        }
        // Days are stored from zero, so day 0 is shown as day 1.
        int nday = day + 1;
        string strn = MyUtils.getString("S_DAY_N");
        strn = strn.Replace("{0}", "<color='#bff'>" + nday + "</color>");
        txtobj.text = strn + ", " + str;
        if (bInitSize) {
            bInitSize = false;
        }
    }

    public float getHeight() {
        return MyUtils.getBoundarySize(this).y;
    }
}
