/*
 * Shows a stock market dialog where the player views current stock prices and buys or sells
 * shares, and can open a price history chart. Opening the dialog requests current prices from the
 * server and writes them into the shared GameData stock list. Each stock then gets a row, built
 * one coroutine at a time, and the content height is set once the last row is placed. Clicking a
 * row records its index and opens the control panel. The amount input there drives the total cost,
 * and buying or selling goes through a confirm dialog that updates money and holdings before
 * rebuilding the rows. The analysis panel fetches history for the selected stock and plots it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using ChartAndGraph;

public class StockMarketDialog : MyDialog
{
    public const string GRAPH_CATEGORY_NAME = "Stock Price";

    public GameObject remainTimePanel;
    public GameObject lblNameField;
    public GameObject lblPriceField;
    public GameObject lblChangeField;
    public GameObject lblOwnField;

    public GameObject lblRefreshTimeValue;
    public GameObject iconClock;

    public GameObject controlPanel;
    public GameObject analysisPanel;
    public GameObject graphChart;
    
    /// <summary>
    /// Every row instantiated by _createBlock is added here.
    /// </summary>
    private List<GameObject> blocks = new List<GameObject>();
    /// <summary>
    /// Refers to GameData.instance.stocks once a load succeeds, so buy and sell changes made
    /// through it are seen by the rest of the game.
    /// </summary>
    private List<Stock> dataList;
    /// <summary>
    /// Row count taken at load time. _createBlock compares each row index against it to find the
    /// last row.
    /// </summary>
    private int total;

    /// <summary>
    /// Index into dataList of the row last clicked. -1 means no selection, and hideControlPanel
    /// restores it.
    /// </summary>
    private int selectedIdx = -1;
    /// <summary>
    /// amount and totalMoney describe the pending order. showControlPanel and hideControlPanel
    /// reset both to 0, and onAmountValueChanged recomputes them.
    /// </summary>
    private int amount;
    private int totalMoney;
    private Stock selectedStock;

    private float elapsedTime;  // for countdown
	/// <summary>
	/// Set to true only after a successful price load. Until then updateRefreshTime keeps the
	/// countdown label and clock icon hidden.
	/// </summary>
	private bool bDidLoadData;

    override protected void Awake()
    {
        base.Awake();

        templateBlock.SetActive(false);
        lblRefreshTimeValue.SetActive(false);
        iconClock.SetActive(false);
    }

    override protected void Start()
    {
        base.Start();

        controlPanel.SetActive(false);
        analysisPanel.SetActive(false);
        mask.SetActive(false);
    }

    override protected void Update()
    {
        base.Update();

        // Accumulates frame time so tick runs about once per second. Resetting to 0 drops any
        // overshoot past 1 second.
        elapsedTime += Time.deltaTime;

        if (elapsedTime > 1.0f) {
            elapsedTime = 0;
            tick();
        }

        // when 'R' key is pressed.
        if (Input.GetKeyUp(KeyCode.R)) {
            testing();
        }
    }

    private void tick()
    {
        updateRefreshTime();        
    }

    override protected void initText()
    {
        base.initText();

        // Activates the control panel while its labels are filled in. Start deactivates it again.
        controlPanel.SetActive(true);

        string title = MyUtils.getString(Strings.S_STOCK_MARKET_DLG_TITLE);
        MyUtils.changeText(lblTitle, title);

        MyUtils.changeText(lblNameField, MyUtils.getString(Strings.S_STOCK_NAME));
        MyUtils.changeText(lblPriceField, MyUtils.getString(Strings.S_STOCK_PRICE));
        MyUtils.changeText(lblChangeField, MyUtils.getString(Strings.S_STOCK_CHANGE));
        MyUtils.changeText(lblOwnField, MyUtils.getString(Strings.S_STOCK_OWN_NUMBER));

        // field and value position.
        float lblGap = 10;

        Transform parentBlock = controlPanel.transform.Find("Own Block");
        GameObject fld = parentBlock.Find("Field").gameObject;
        GameObject val = parentBlock.Find("Value").gameObject;
        MyUtils.changeText(fld, MyUtils.getString(Strings.S_STOCK_OWN_NUMBER) + ":");
        // Each field label is placed with its value 10 units apart. The same pattern repeats for
        // every block below.
        MyUtils.repositionFieldAndValueLabel(fld, val, lblGap, false);

        parentBlock = controlPanel.transform.Find("Avg Price Block");
        fld = parentBlock.Find("Field").gameObject;
        val = parentBlock.Find("Value").gameObject;
        MyUtils.changeText(fld, MyUtils.getString(Strings.S_STOCK_AVERAGE_PRICE) + ":");
        MyUtils.repositionFieldAndValueLabel(fld, val, lblGap, false);

        parentBlock = controlPanel.transform.Find("Price Block");
        fld = parentBlock.Find("Field").gameObject;
        val = parentBlock.Find("Value").gameObject;
        MyUtils.changeText(fld, MyUtils.getString(Strings.S_STOCK_PRICE) + ":");
        MyUtils.repositionFieldAndValueLabel(fld, val, lblGap, false);

        parentBlock = controlPanel.transform.Find("Amount Block");
        fld = parentBlock.Find("Field").gameObject;
        val = parentBlock.Find("Inputer").gameObject;
        MyUtils.changeText(fld, MyUtils.getString(Strings.S_AMOUNT) + ":");
        MyUtils.repositionFieldAndValueLabel(fld, val, lblGap, false);

        parentBlock = controlPanel.transform.Find("Total Money Block");
        fld = parentBlock.Find("Field").gameObject;
        val = parentBlock.Find("Value").gameObject;
        MyUtils.changeText(fld, MyUtils.getString(Strings.S_TOTAL_MONEY) + ":");
        MyUtils.repositionFieldAndValueLabel(fld, val, lblGap, false);

        // button text
        Transform btnContainer = controlPanel.transform.Find("Button Panel");

        Transform sellBtn = btnContainer.transform.Find("Sell Button");
        Transform txt = sellBtn.transform.Find("Text");
        MyUtils.changeText(txt, MyUtils.getString(Strings.S_SELL));

        Transform buyBtn = btnContainer.transform.Find("Buy Button");
        txt = buyBtn.transform.Find("Text");
        MyUtils.changeText(txt, MyUtils.getString(Strings.S_BUY));

        Transform closeBtn = btnContainer.transform.Find("Close Button");
        txt = closeBtn.transform.Find("Text");
        MyUtils.changeText(txt, MyUtils.getString(Strings.S_CLOSE));

        // analysis panel
        Transform closeBtn2 = analysisPanel.transform.Find("Close Button");
        txt = closeBtn2.transform.Find("Text");
        MyUtils.changeText(txt, MyUtils.getString(Strings.S_CLOSE));
    }
        
    override public bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true)
    {
        // Everything here only runs when the base dialog actually opened. Otherwise show returns
        // false with no request sent.
        if (base.show(mode, bPlaySoundEffect)) {
			MyUtils.removeAllChildren(displayPanel);
			// Clears old rows and scrolls the list back to the top before the new data arrives.
			displayPanel.transform.localPosition = new Vector2 (0, 0);

			scene.showLoadingAnim (1.0f);

            ConnManager.Instance.loadStockData((result, respCode, data) => {
                scene.hideLoadingAnim ();
                if (result && data != null && data.IsArray) {
					bDidLoadData = true;

                    List<JsonData> jsonList = data.AsArray;
                    int index = 0;
                    // index advances for every array entry, including skipped ones, so entry i
                    // always maps to stocks[i]. Entries that are not objects, or that lie past the
                    // end of the local stock list, leave that stock unchanged.
                    foreach (JsonData v in jsonList) {
                        if (v.IsObject && GameData.instance.stocks.Count > index) {
                            IDictionary<string, JsonData> jsonDict = v.AsObject;
                            Stock stock = GameData.instance.stocks[index];
                            stock.index = index;
                            stock.price = jsonDict["price"].AsFloat;
                            stock.lastPrice = jsonDict["last_price"].AsFloat;
                        }
                        index++;
                    }

                    dataList = GameData.instance.stocks;
                    total = dataList.Count;
                    updateDisplay(0);
                } else {
                    SoundManager.playError();
                    showEmptyMessage();

                    scene.alert(Strings.S_ALERT_CONNECTION_LOST);
                }
            });

            return true;
        }

        return false;
    }

    private void updateRefreshTime() {
		if (bDidLoadData) {
			// it's next timestamp - current timestamp
			string timestamp = MyUtils.getTimestamp (ServerInfo.Instance.systemTime);
			// The first 10 characters of the timestamp form the date part. Appending midnight
			// gives the start of that day.
			string nextDate = timestamp.Substring (0, 10) + " 00:00:00";
			System.DateTime nextDt = MyUtils.parseTimestamp (nextDate, "yyyy-MM-dd HH:mm:ss");
			int seconds = MyUtils.getDiffSeconds (nextDt, MyUtils.getNowDate ()) + GameData.instance.systemTimeAdjustment;

			// Seconds left until the next daily refresh. For example, if the difference plus
			// systemTimeAdjustment is 3600, the label shows the short form of 82800 seconds.
			int refreshMoment = 86400 - (seconds);
			string affordTimeStr = MyUtils.getTimeStringShort (refreshMoment, false);
			MyUtils.changeText (lblRefreshTimeValue, affordTimeStr);
			lblRefreshTimeValue.SetActive (true);
			iconClock.SetActive (true);
		} else {
			lblRefreshTimeValue.SetActive (false);
			iconClock.SetActive (false);
		}
    }

    /// <summary>
    /// The interval argument is not read. Every call rebuilds all rows from dataList.
    /// </summary>
    public void updateDisplay(float interval = 0) {
        MyUtils.removeAllChildren(displayPanel);

        int index = 0;
        // Each row's creation starts its own coroutine, so rows appear on a later frame rather
        // than inside this call.
        for (int i = 0; i < dataList.Count; i++) {
            Stock stock = dataList[i];
            createBlock(index, stock);
            index++;
        }
    }

    private void createBlock(int index, Stock stock)
    {
        StartCoroutine(_createBlock(index, stock));
    }

    IEnumerator _createBlock(int index, Stock stock)
    {
        // Waiting zero seconds still defers the rest of the row setup to a later frame.
        yield return new WaitForSeconds(0.0f);

        Vector2 blockSize = MyUtils.getBoundarySize(templateBlock);

        float gap = 0.0f;        

        GameObject block = Instantiate(templateBlock);
        block.name = "Block - " + index;
        block.transform.SetParent(displayPanel.transform);

        float x = 0;
        // Rows stack downward by the template height. With a height of 40, row 3 sits at y = -120.
        float y = -blockSize.y * index;

        float scale = 1.0f;

        block.transform.SetParent(displayPanel.transform);
        block.transform.localScale = new Vector2(scale, scale);
        block.transform.localPosition = new Vector2(x, y);

        block.SetActive(true);
        blocks.Add(block);

        // Even rows are fully transparent and odd rows get 0.06 opacity, giving alternating
        // stripes.
        if (index % 2 == 0) {
            MyUtils.setOpacity(block, 0);
        } else {
            MyUtils.setOpacity(block, 0.06f);
        }

        MyCustValue custVal = block.GetComponent<MyCustValue>();
        // Stores the row index on the row itself so doClickBlock can recover which stock was
        // clicked.
        custVal.num1 = index;

        // name
        Transform childBlock = block.transform.Find("Name Block");
        GameObject lblName = childBlock.Find("Text").gameObject;
        MyUtils.changeText(lblName, stock.getName());

        // price
        childBlock = block.transform.Find("Price Block");
        GameObject lblPrice = childBlock.Find("Text").gameObject;
        MyUtils.changeText(lblPrice, stock.price.ToString("F1"));

        // change
        childBlock = block.transform.Find("Change Block");
        GameObject lblChange = childBlock.Find("Text").gameObject;
        float diff = stock.price - stock.lastPrice;
        // Only the size of the change is printed. The direction is shown by the icon orientation
        // and colour below.
        MyUtils.changeText(lblChange, Mathf.Abs(diff).ToString("F1"));

        // own
        childBlock = block.transform.Find("Own Block");
        GameObject lblOwn = childBlock.Find("Text").gameObject;
        MyUtils.changeText(lblOwn, stock.ownNumber.ToString());

        GameObject iconTriangle = lblChange.transform.parent.Find("Icon").gameObject;
        // A rising price flips the triangle vertically and colours it red. An unchanged or falling
        // price keeps the default orientation and uses green.
        iconTriangle.transform.localScale = diff > 0 ? new Vector2(1, -1) : new Vector2(1, 1);

        Color color = diff > 0 ? MyColor.red : MyColor.green;
        MyUtils.setColor(iconTriangle, color);
        MyUtils.setColor(lblPrice, color);
        MyUtils.setColor(lblChange, color);

        // The row with the last index sets the scroll content height.
        if (index == total - 1) {            
            didFinishUpdateBlocks(blockSize.y, gap);
        }
    }

    override public void doClickBlock()
    {
        base.doClickBlock();        

        GameObject selectedObj = MyUtils.getSelectedGUI();
        if (selectedObj != null) {
            MyCustValue custVal = selectedObj.GetComponent<MyCustValue>();
            // Reads back the index that _createBlock stored on the row.
            selectedIdx = custVal.num1;

            showControlPanel();
        }
    }

    private void didFinishUpdateBlocks(float blockH, float gap)
    {        
        // Total list height. With 5 rows of height 40 and a gap of 0, this gives 200.
        float height = total * blockH + (total - 1) * gap;
        setContentHeight(height);
    }

    private void showControlPanel()
    {
        int idx = selectedIdx;
        // Rejects clicks that arrive with no valid selection, for example while selectedIdx is
        // still -1.
        if (idx < 0 || idx >= dataList.Count) {
            logWarning("index is wrong! " + idx);
            return;
        }

        // Opening or refreshing the panel always starts a fresh order of 0 shares.
        totalMoney = 0;
        amount = 0;

        mask.SetActive(true);
        controlPanel.SetActive(true);

        var stock = dataList[idx];
        // Kept for the buy, sell, income and price calculations, which run after the panel is
        // shown.
        selectedStock = stock;

        Transform parentBlock = controlPanel.transform.Find("Name Block");
        Transform lbl = parentBlock.Find("Text");
        MyUtils.changeText(lbl, stock.getName());

        parentBlock = controlPanel.transform.Find("Own Block");
        lbl = parentBlock.Find("Value");
        MyUtils.changeText(lbl, stock.ownNumber.ToString());

        parentBlock = controlPanel.transform.Find("Avg Price Block");
        lbl = parentBlock.Find("Value");
        MyUtils.changeText(lbl, stock.getAvgBuyPrice().ToString("F1"));

        parentBlock = controlPanel.transform.Find("Price Block");
        lbl = parentBlock.Find("Value");
        MyUtils.changeText(lbl, stock.price.ToString("F1"));

        parentBlock = controlPanel.transform.Find("Amount Block");
        lbl = parentBlock.Find("Inputer");
        InputField inputFld = lbl.GetComponent<InputField>();
        inputFld.text = amount.ToString();

        updateTotalMoney();
    }

    public void onAmountValueChanged()
    {
        var selObj = MyUtils.getSelectedGUI();
        InputField inputFld = selObj.GetComponent<InputField>();

        if (inputFld != null) {
            // Unparsable text leaves amount at 0. The cost is rounded to whole money, so 3 shares
            // at 12.5 gives Mathf.RoundToInt(37.5) = 38.
            int.TryParse(inputFld.text, out amount);
            totalMoney = Mathf.RoundToInt(amount * selectedStock.price);
            updateTotalMoney();
        }
    }

    private void updateTotalMoney()
    {
        Transform parentBlock;
        Transform lbl;

        parentBlock = controlPanel.transform.Find("Total Money Block");
        lbl = parentBlock.Find("Value");
        MyUtils.changeText(lbl, totalMoney.ToString());
    }

    public void doHideControlPanel()
    {
        SoundManager.playClickButton();
        hideControlPanel();
    }

    private void hideControlPanel()
    {
        mask.SetActive(false);
        controlPanel.SetActive(false);
        selectedIdx = -1;

        totalMoney = 0;
        amount = 0;
    }

    public void doBuyStock()
    {
        // Zero or negative amounts are rejected before any money check.
        if (amount <= 0) {
            scene.alert(Strings.S_ALERT_INPUT_AMOUNT_WRONG);
            SoundManager.playError();
            return;
        }

        SoundManager.playClickButton();

        // Affordability is checked against the totalMoney computed when the amount was entered.
        if (GameData.instance.playerData.money >= totalMoney && selectedStock != null) {
            string target = MyUtils.getString(Strings.S_THE_STOCK);
            string msg = MyUtils.getString(Strings.S_CONFIRM_BUY_SOMETHING, target);

            scene.confirm(msg, () => {
                // The callback runs only if the player confirms. After updating money and holdings
                // it rebuilds the rows and reopens the panel, which resets the amount to 0.
                GameData.instance.decreaseMoney(totalMoney);
                scene.showPlayerInfo(true);

                selectedStock.increaseOwnNumber(amount);

                SoundManager.play("buy");
                updateDisplay(0);
                showControlPanel();
            });

        } else {
            SoundManager.playError();
            scene.alert(Strings.S_ALERT_MONEY_IS_NOT_ENOUGH);
        }
    }

    public void doSellStock()
    {
        if (amount <= 0) {
            scene.alert(Strings.S_ALERT_INPUT_AMOUNT_WRONG);
            SoundManager.playError();
            return;
        }

        SoundManager.playClickButton();

        // increase money
        if (selectedStock != null && selectedStock.ownNumber >= amount) {
            string target = MyUtils.getString(Strings.S_THE_STOCK);
            string msg = MyUtils.getString(Strings.S_CONFIRM_SELL_SOMETHING, target);

            scene.confirm(msg, () => {
                selectedStock.decreaseOwnNumber(amount);
                GameData.instance.increaseMoney(totalMoney);
                scene.showPlayerInfo(true);

                // Computed after decreaseOwnNumber has already run on the stock.
                int income = calculateIncome(amount);
                // A profit is added to the total stock earnings and reported. A zero or negative
                // result is reported as a loss of -income, so a loss of 20 shows 20.
                if (income > 0) {
                    GameData.instance.increaseTotalStockEarnedMoney(income);
                    msg = MyUtils.getString(Strings.S_GROWL_STOCK_EARN_MONEY, income);
                    scene.growl(msg);
                } else {
                    msg = MyUtils.getString(Strings.S_GROWL_STOCK_LOSE_MONEY, -income);
                    scene.growl(msg);
                }

                SoundManager.play("cash_register");
                updateDisplay(0);
                showControlPanel();
            });

        } else {
            SoundManager.playError();
            scene.alert(Strings.S_ALERT_INPUT_AMOUNT_WRONG);
        }
    }
        
    private int calculateIncome(int soldAmount)
    {
	    if (selectedStock != null) {
		    float avgPrice = selectedStock.getAvgBuyPrice();
		    float curPrice = selectedStock.price;

		    // Both totals are rounded before subtracting. For example, selling 10 shares bought at
		    // an average of 12.0, now priced at 15.0, gives 150 - 120 = 30.
		    int total1 = Mathf.RoundToInt (soldAmount * avgPrice);
		    int total2 = Mathf.RoundToInt (soldAmount * curPrice);

		    return total2 - total1;
	    }

        return 0;
    }

    public void doHideAnalysisPanel()
    {
        SoundManager.playClickButton();

        var graph = graphChart.GetComponent<GraphChartBase>();
        graph.DataSource.ClearCategory(GRAPH_CATEGORY_NAME);

        // The graph data is cleared while the panel is still active. The panel is deactivated 0.03
        // seconds later.
        MyUtils.delayProcess(0.03f, () => {
            analysisPanel.SetActive(false);
        });
    }

    public void doShowAnalysisPanel()
    {
        SoundManager.playClickButton();

        analysisPanel.SetActive(true);
        loadStockHistoryData();
    }

    private void loadStockHistoryData()
    {
		scene.showLoadingAnim (1.0f);

        // Requests history for the currently selected stock index. A failed response only hides
        // the loading animation.
        ConnManager.Instance.loadStockHistory(selectedIdx, (result, respCode, data) => {
			scene.hideLoadingAnim ();
            if (result && data != null && data.IsArray) {
                // Copies the array before reversing so the response data itself is not reordered.
                // Each element must be readable as a float.
                List<JsonData> jsonList = new List<JsonData>(data.AsArray);
                jsonList.Reverse();
                List<float> numList = new List<float>();

                foreach (JsonData v in jsonList) {
                    float num = v.AsFloat;
                    numList.Add(num);
                }

                showChart(numList);
            }
        });
    }

    private void showChart(List<float> numberList)
    {
        var graph = graphChart.GetComponent<GraphChartBase>();
        if (graph != null) {
            // Clearing and adding all points inside one batch means the chart applies the new
            // series together at EndBatch. Each point's x value is its position in the list.
            graph.DataSource.StartBatch();
            graph.DataSource.ClearCategory(GRAPH_CATEGORY_NAME);
            int index = 0;
            foreach (float v in numberList) {                
                graph.DataSource.AddPointToCategory(GRAPH_CATEGORY_NAME, index, v, -1);
                index++;
            }

            graph.DataSource.EndBatch();
        } else {
            logWarning("cannot find graph chart object!");
        }
    }

    override public bool processEscFunc()
    {
        // Closing either open panel consumes the key press and returns true. Otherwise false is
        // returned.
        base.processEscFunc();

        if (controlPanel.activeInHierarchy || analysisPanel.activeInHierarchy) {
            controlPanel.SetActive(false);
            analysisPanel.SetActive(false);
            mask.SetActive(false);
            return true;
        }

        return false;
    }

    private void testing()
    {
        // Clears the plotted history from the chart. Update calls this when the R key is released.
        var graph = graphChart.GetComponent<GraphChartBase>();
        graph.DataSource.ClearCategory(GRAPH_CATEGORY_NAME);
    }
}
