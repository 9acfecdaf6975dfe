/*
 * Shows the daily reports as a scrolling column of blocks and, on request, a line chart of one
 * measure across days. show copies GameData's report list into dataList. updateDisplay then hands
 * a queue copy of that list to a coroutine, which builds one block per step and finally sizes the
 * scroll content from totalHeight. Each block gets a date label and a stack of text rows built by
 * createDataFields. The analysis panel draws from the same dataList, so show must run before the
 * chart is opened; chartMode picks the series showChart plots, and clearChart empties every series
 * before the panel hides.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class DailyReportDialog : MyDialog
{
    private const string GRAPH_CATEGORY_NAME_NET_INCOME = "NET INCOME";
    private const string GRAPH_CATEGORY_NAME_INCOME = "INCOME";
    private const string GRAPH_CATEGORY_NAME_COST = "COST";
    private const string GRAPH_CATEGORY_NAME_VISITS = "VISITS";
    private const string GRAPH_CATEGORY_NAME_SOLD_COUNT = "SOLD COUNT";

    /// <summary>
    /// Each value is a single bit so it can be tested with a bitwise AND. showChart checks the bits
    /// in declaration order and plots only the first one set, so a combined value such as 6 (Income
    /// | Cost) draws the Income series alone, and 0 draws nothing.
    /// </summary>
    public enum ChartMode {
        NetIncome = 1,
        Income = 2,
        Cost = 4,
        Visits = 8,
        SoldCount = 16
    }
    
    public GameObject analysisPanel;
    public GameObject graphChart;

    /// <summary>
    /// Bottom edge of the last placed block, written by createBlock and passed to setContentHeight
    /// once every block exists.
    /// </summary>
    private float totalHeight = 0f;

    private List<DailyReport> dataList;
    /// <summary>
    /// Queue of reports not yet turned into blocks; the coroutine takes from its front.
    /// </summary>
    private List<DailyReport> remainDatas;
    /// <summary>
    /// Count of blocks created in the current pass, used as each new block's row index.
    /// </summary>
    private int total;

    private ChartMode chartMode = ChartMode.NetIncome;

    public DailyReportDialog()
    {
    }

    protected override void Awake() {
        base.Awake();
        // The template stays hidden and is only cloned; each clone is switched on in createBlock.
        templateBlock.SetActive(false);
    }
	
    public bool show() {
        if (base.show(AnimationMode.Slide)) {
            MyUtils.removeAllChildren(displayPanel.transform);
            analysisPanel.SetActive(false);
            
            string text = MyUtils.getString("S_DAILY_REPORT_DLG_TITLE");
            MyUtils.changeText(lblTitle, text);

            // Copied, so later changes to GameData's list do not alter the rows or chart of an
            // open dialog.
            dataList = new List<DailyReport>(GameData.instance.dailyReports);
            // Scrolls the content back to the top each time the dialog opens.
            displayPanel.transform.localPosition = new Vector2(0f, 0f);
            updateDisplay();

            return true;
        }

        return false;
    }

    public void updateDisplay() {
        MyUtils.removeAllChildren(displayPanel);
        // Rebuilds from a fresh copy and restarts the row index at 0, so rows are placed from the
        // top again.
        remainDatas = new List<DailyReport>(dataList);
        total = 0;
        StartCoroutine(showNextData());
    }

    private void didUpdateDisplay() {
        setContentHeight(totalHeight);
    }

    /// <summary>
    /// Builds the block for the front report, yields, then starts itself again, so block creation
    /// is spread over frames rather than done in one step. When the queue is empty it sets the
    /// content height. An empty list creates no block, so totalHeight keeps whatever value it
    /// already had.
    /// </summary>
    IEnumerator showNextData() {
        if (remainDatas != null && remainDatas.Count > 0) {
            var data = remainDatas[0];
            createBlock(data, total++);
            remainDatas.RemoveAt(0);

            yield return new WaitForSeconds(0);
            StartCoroutine(showNextData());
        }
        else {
            didUpdateDisplay();
        }
    }
    
    private GameObject createBlock(DailyReport data, int index) {
        if (templateBlock != null) {
            var blockSize = templateBlock.GetSize();
            var blockH = (int)blockSize.y;

            var block = Instantiate(templateBlock);
            block.transform.SetParent(displayPanel.transform);
            block.transform.localScale = new Vector2(1f, 1f);
            block.SetActive(true);

            var padding = 10;

            // Date
            var dateObj = block.transform.Find("Date").gameObject;
            MyUtils.changeText(dateObj, data.getDateString());
            
            // Data
            var dataObj = block.transform.Find("Data Panel").gameObject;
            createDataFields(data, dataObj);

            // Rows step down by block height plus padding: with a 100-unit block, row 2 sits at y
            // = -220 and the content height becomes 220 + 100 = 320.
            var posY = index * -(blockH + padding);
            block.transform.localPosition = new Vector2(0f, posY);
            totalHeight = -posY + blockSize.y;
            
            return block;
        }
        else {
            return null;
        }
    }

    private void createDataFields(DailyReport data, GameObject panel) {
        string text = null;
        var index = 0;
        
        // Clears any children already under the panel, then adds six rows at indexes 0 to 5.
        MyUtils.removeAllChildren(panel);

        text = buildDataText("S_REPORT_VISITS", data.visits.ToString(), MyColor.parameterColor);
        createDataField(index++, text, panel);
        
        text = buildDataText("S_REPORT_SOLD_COUNT", data.soldCount.ToString(), MyColor.parameterColor);
        createDataField(index++, text, panel);
        
        text = buildDataText("S_REPORT_INCOME", data.income + " G", MyColor.parameterColor);
        createDataField(index++, text, panel);

        text = buildDataText("S_REPORT_COST", data.cost + " G", MyColor.parameterColor);
        createDataField(index++, text, panel);
        
        createDataField(index++, "-------------------------------------", panel);

        // Net is income minus cost, cast to int; zero or above is shown green and below zero red.
        var net = (int)(data.income - data.cost);
        var netColor = net >= 0 ? MyColor.lightGreen : MyColor.lightred;
        text = buildDataText("S_REPORT_NET_INCOME", net + " G", netColor);
        createDataField(index++, text, panel);
    }

    private string buildDataText(string fieldKey, string valueStr, Color paramColor) {
        // The label gets a {0} placeholder, which is wrapped in a color tag and then filled by
        // string.Format, so the localized label must contain no braces of its own, since
        // string.Format reads them as placeholders.
        string text = MyUtils.getString(fieldKey) + ": {0}";
        
        // Parameter color
        text = StringUtils.appendColorTagForParameter(text, paramColor);
        
        // Insert parameter
        text = string.Format(text, valueStr);

        return text;
    }

    private GameObject createDataField(int index, string text, GameObject parentObj) {
        var bs = MyUtils.getBoundarySize(parentObj);

        Color32 color = new Color32(225, 225, 225, 255);
        GameObject textObj = MyUtils.createTextGameObject(text, color, 24, TextAnchor.UpperLeft);
        textObj.SetSize(new Vector2(500f, 24f));
        RectTransform rect = textObj.GetComponent<RectTransform>();
        // Anchors and pivot sit at the parent's top-left corner so localPosition measures from
        // there downward.
        rect.anchorMin = new Vector2(0, 1f);
        rect.anchorMax = new Vector2(0, 1f);
        rect.pivot = new Vector2(0, 1f);

        textObj.transform.SetParent(parentObj.transform);
        var size = MyUtils.getBoundarySize(textObj);

        var padding = 5f;
        // Rows stack by the measured text height: with a 24-unit height and 5 padding, row 2 sits
        // at x = 5, y = -24*2 - 5 = -53.
        textObj.transform.localPosition = new Vector2(padding, -size.y * index - padding);

        return textObj;
    }

    public void doHideAnalysisPanel() {
        SoundManager.playClickButton();
        // The series are emptied at once, while the panel itself hides 0.03 seconds later.
        clearChart();
        MyUtils.delayProcess(0.03f, delegate {
            analysisPanel.SetActive(false);
        });
    }

    public void doShowAnalysisPanel() {
        SoundManager.playClickButton();
        analysisPanel.SetActive(true);
        showChart();
    }

    /// <summary>
    /// Empties all five series, so no points remain when the panel is shown again.
    /// </summary>
    private void clearChart() {
        var graphChartBase = graphChart.GetComponent<ChartAndGraph.GraphChartBase>();
        var source = graphChartBase.DataSource;
        source.ClearCategory(GRAPH_CATEGORY_NAME_INCOME);
        source.ClearCategory(GRAPH_CATEGORY_NAME_COST);
        source.ClearCategory(GRAPH_CATEGORY_NAME_VISITS);
        source.ClearCategory(GRAPH_CATEGORY_NAME_SOLD_COUNT);
        source.ClearCategory(GRAPH_CATEGORY_NAME_NET_INCOME);
    }

    private void showChart() {
        var graphChartBase = graphChart.GetComponent<ChartAndGraph.GraphChartBase>();
        if (graphChartBase != null) {
            var source = graphChartBase.DataSource;
            // Batching wraps the clears and adds so the chart takes them in as one update.
            source.StartBatch();
            
            // 1. clear
            source.ClearCategory(GRAPH_CATEGORY_NAME_INCOME);
            source.ClearCategory(GRAPH_CATEGORY_NAME_COST);
            source.ClearCategory(GRAPH_CATEGORY_NAME_VISITS);
            source.ClearCategory(GRAPH_CATEGORY_NAME_SOLD_COUNT);
            source.ClearCategory(GRAPH_CATEGORY_NAME_NET_INCOME);

            // 2. data
            int index = 0;
            foreach (var data in dataList) {
                // X is the report's day and Y the chosen measure; only the first matching mode
                // branch runs for each report.
                if ((chartMode & ChartMode.NetIncome) > 0) {
                    var income = (data.income - data.cost);
                    source.AddPointToCategory(GRAPH_CATEGORY_NAME_NET_INCOME, data.day, income);
                }
                else if ((chartMode & ChartMode.Income) > 0) {
                    source.AddPointToCategory(GRAPH_CATEGORY_NAME_INCOME, data.day, data.income);
                }
                else if ((chartMode & ChartMode.Cost) > 0) {
                    source.AddPointToCategory(GRAPH_CATEGORY_NAME_COST, data.day, data.cost);
                }
                else if ((chartMode & ChartMode.Visits) > 0) {
                    source.AddPointToCategory(GRAPH_CATEGORY_NAME_VISITS, data.day, data.visits);
                }
                else if ((chartMode & ChartMode.SoldCount) > 0) {
                    source.AddPointToCategory(GRAPH_CATEGORY_NAME_SOLD_COUNT, data.day, data.soldCount);
                }
                
                index++;
            }

            source.EndBatch();
        }
        else {
            logWarning("cannot find graph chart object!");
        }
    }

    // 和 Unity 按钮的值對應
    public void doSwitchChartMode(int val) {
        // The button's int is cast straight to ChartMode with no range check, and the chart is
        // redrawn at once from dataList.
        chartMode = (ChartMode)val;
        log("########### val: " + val + ", chartMode: " + chartMode);
        showChart();
    }

    /// <summary>
    /// Esc first runs the base handling. If the analysis panel is open, it is closed like
    /// doHideAnalysisPanel but without the click sound, and true reports the key as consumed;
    /// otherwise the method returns false.
    /// </summary>
    public override bool processEscFunc() {
        base.processEscFunc();
        
        if (analysisPanel.activeInHierarchy) {
            clearChart();
            MyUtils.delayProcess(0.03f, delegate {
                analysisPanel.SetActive(false);
            });
            return true;
        }

        return false;
    }
}
