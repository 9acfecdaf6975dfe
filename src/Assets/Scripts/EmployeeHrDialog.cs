/*
 * Lists the candidate employees held in GameData as rows in a scroll panel and lets the player
 * hire one or pay a gem to reroll the list. Each row is a copy of a hidden template block, filled
 * by a coroutine after a staggered delay. The coroutine finishing the last row re-enables the
 * refresh button, which was grayed out while a staggered build ran. A once-per-second tick redraws
 * the countdown to the next free refresh. Clicking a row parses its Index label into selectedIdx,
 * which the hire confirm and cancel callbacks share to find the candidate and dim or restore that
 * row.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class EmployeeHrDialog : MyDialog {
	public GameObject remainTimePanel;
	public GameObject lblRefreshTimeValue;
	public GameObject btnRefresh;
	List<GameObject> blocks = new List<GameObject>();
	private Color blockColor;
	/// <summary>
	/// Candidate count from the last non-empty rebuild; _createBlock compares each row index with
	/// total-1 to spot the final row.
	/// </summary>
	private int total;
	/// <summary>
	/// Row index of the current selection, or -1 for none; set in doClickBlock and cleared again by
	/// each confirm or cancel outcome.
	/// </summary>
	private int selectedIdx = -1;
	/// <summary>
	/// Accumulates frame time so that Update calls tick about once a second.
	/// </summary>
	private float elapsedTime;

	protected override void Awake() {
		base.Awake();

		// The template stays hidden so that only the copies activated in _createBlock appear.
		templateBlock.SetActive(false);
		blockColor = templateBlock.GetComponent<Image>().color;

		bool bPlatformSteam = GameManager.isPlatformSteam();
		// On Steam both the paid refresh button and the countdown panel are hidden.
		btnRefresh.SetActive(!bPlatformSteam);
		remainTimePanel.SetActive(!bPlatformSteam);
	}

	protected override void Start () {
		base.Start();

		string text = MyUtils.getString("S_EMPLOYEE_HR_DLG_TITLE");
		MyUtils.changeText(lblTitle, text);
	}

	protected override void Update() {
		base.Update();

		elapsedTime += Time.deltaTime;
		if (elapsedTime > 1f) {
			// Resetting to zero drops the fraction over one second, so ticks land slightly more
			// than a second apart.
			elapsedTime = 0f;
			tick();
		}
	}

	private void tick() {
		updateRefreshTime();
	}

	public override bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true) {
		if (base.show (mode, bPlaySoundEffect)) {
			// When the refresh check returns true, rows come in half a second apart with a sound
			// per row; otherwise they come in 0.1 s apart with no sound.
			bool bNeedRefresh = GameData.instance.checkLastRefreshHrCenterTime ();
			if (bNeedRefresh) {
					updateBlocks (true, 0.5f);
			} else {
					updateBlocks (false, 0.1f);
			}

			updateRefreshTime();

			return true;
		}
		return false;
	}

	private void updateRefreshTime() {
		int elaps_seconds = GameData.instance.getElapsedSecondsFromLastRefreshHrCenterTime ();
		// The refresh window is 14400 seconds, so 3600 elapsed seconds leave 10800 to show.
		int remain_seconds = 14400 - elaps_seconds;
		string timeStr = MyUtils.getTimeStringShort (remain_seconds);
		MyUtils.changeText(lblRefreshTimeValue, timeStr);
	}

	public void updateBlocks(bool bProcessEffect = false, float interval = 0f) {
		// Old rows are cleared first so that a rebuild never stacks on top of earlier rows.
		MyUtils.removeAllChildren(displayPanel);

		List<Employee> employees = GameData.instance.getHrEmployees ();
		if (employees != null && employees.Count > 0) {
			total = employees.Count;

			int idx = 0;
			foreach (Employee e in employees) {
				// Each row waits idx times interval seconds; with an interval of 0.5, row 3
				// appears after 1.5 s.
				float delay = idx * interval;
				createEmployeeBlock(e, delay, idx, bProcessEffect);
				idx++;
			}

			// The button stays disabled until the last row's coroutine calls
			// didFinishUpdateBlocks; with a zero interval it is not disabled, but the enable call
			// still runs.
			if (interval > 0f)
				disableRefreshButton (btnRefresh);
		}
		else {
			// With no candidates, a "no data" label is centred using the parent's size, with y
			// negative because rows run downward from the top.
			Vector2 panelSize = MyUtils.getBoundarySize(displayPanel.transform.parent);
			string strNoData = MyUtils.getString("S_NO_DATA");
			GameObject lblNoData = MyUtils.createTextGameObject(strNoData, MyColor.textColor, 32, TextAnchor.MiddleCenter);
			lblNoData.SetSize(new Vector2(400, 50));
			lblNoData.transform.SetParent(displayPanel.transform);
			lblNoData.transform.localPosition = new Vector2(panelSize.x / 2, -panelSize.y / 2);
		}
	}

	private void didFinishUpdateBlocks() {
		enableRefreshButton (btnRefresh);
	}

	private void disableRefreshButton(GameObject btn) {
		MyUtils.disableButton (btn);
		// Every direct child of the button is grayed; enableRefreshButton undoes this by resetting
		// each child's material.
		foreach (Transform child in btn.transform) {
			MyUtils.grayscale (child);
		}
	}

	private void enableRefreshButton(GameObject btn) {
		MyUtils.enableButton (btn);
		foreach (Transform child in btn.transform) {
			MyUtils.resetMaterial (child.gameObject);
		}
	}

	public void createEmployeeBlock(Employee e, float delay, int index, bool bProcessEffect = false) {
		StartCoroutine(_createBlock(e, delay, index, bProcessEffect));
	}

	/// <summary>
	/// Builds one row after its delay. Rows go down from the top, spaced by the template height
	/// plus 5; with a height of 100, row 2 sits at y = -210.
	/// </summary>
	private IEnumerator _createBlock(Employee e, float delay, int index, bool bProcessEffect = false) {
		yield return new WaitForSeconds(delay);

		Vector2 boundarySize = MyUtils.getBoundarySize(displayPanel);
		float panelH = boundarySize.y;
		Vector2 blockSize = MyUtils.getBoundarySize(templateBlock);
		float padding = 5f;
		Vector2 pos = Vector2.zero;
		GameObject block = GameObject.Instantiate(templateBlock) as GameObject;
		block.transform.SetParent(displayPanel.transform);
		float x = 0f;
		float y = index * -(blockSize.y + padding);

		block.transform.SetParent(displayPanel.transform);
		block.transform.localScale = new Vector2 (1f, 1f);
		block.transform.localPosition = new Vector2 (x, y);
		RectTransform rt = block.GetComponent<RectTransform> ();
		// Zero left and right offsets make the row span its horizontal anchors regardless of where
		// it was instantiated.
		rt.offsetMin = new Vector2 (0f, rt.offsetMin.y);
		rt.offsetMax = new Vector2 (0f, rt.offsetMax.y);

		block.SetActive(true);

		GameObject indexObj = block.transform.Find ("Index").gameObject;
		// doClickBlock parses this text back into selectedIdx, so it must stay a plain integer.
		MyUtils.changeText (indexObj, index.ToString());

		float offsetY = 2f;

		GameObject picPanel = block.transform.Find("Picture Panel").gameObject;
		Vector2 picSize = MyUtils.getBoundarySize(picPanel);
		float pic_size = picSize.x;
		GameObject monsterImage = e.createImageObj (pic_size, "Monster Image", false);
		monsterImage.transform.SetParent(picPanel.transform);
		// The picture is centred in a square as wide as the picture panel and nudged up by
		// offsetY.
		monsterImage.transform.localPosition = new Vector2(pic_size/2, -pic_size/2 + offsetY);

		GameObject lblName = block.transform.Find("Name").gameObject;
		MyUtils.changeText(lblName, e.name);

		GameObject lblSalary = block.transform.Find("Salary").gameObject;
		MyUtils.changeText(lblSalary, e.salary.ToString());

		GameObject lblPeriod = block.transform.Find("Period").gameObject;
		string strPeriod = "/" + MyUtils.getString ("S_WEEK");
		MyUtils.changeText(lblPeriod, strPeriod);

		float descH = MyUtils.getActualHeight (content);
		RectTransform cprt = content.GetComponent<RectTransform> ();
		cprt.sizeDelta = new Vector2 (cprt.sizeDelta.x, descH);
		cprt.SetLeftTopPosition (new Vector2(0f, -3f));

		GameObject abilityPanel = block.transform.Find ("Ability Panel").gameObject;
		GameObject ptSamplePanel = abilityPanel.transform.Find ("Point Sample Panel").gameObject;
		List<Color> ptColorList = new List<Color> ();
		// The sample panel's children supply the point colours in child order, and the six
		// abilities below take them in that order, so it needs at least six children or the list
		// index throws.
		foreach (Transform child in ptSamplePanel.transform) {
			Color color = MyUtils.getColor (child.gameObject);
			ptColorList.Add (color);
		}

		int c = 0;
		GameObject panel = abilityPanel.transform.Find ("Stamina Panel").gameObject;
		initAttrFieldAndValue (panel, "S_EMPLOYEE_ABILITY_STAMINA");
		initAttrPoints (panel, e.stamina, ptColorList[c++]);

		panel = abilityPanel.transform.Find ("Move Speed Panel").gameObject;
		initAttrFieldAndValue (panel, "S_EMPLOYEE_ABILITY_MOVE_SPEED");
		initAttrPoints (panel, e.moveSpeed, ptColorList[c++]);

		panel = abilityPanel.transform.Find ("Cashier Panel").gameObject;
		initAttrFieldAndValue (panel, "S_EMPLOYEE_ABILITY_CASHIER");
		initAttrPoints (panel, e.cashier, ptColorList[c++]);

		panel = abilityPanel.transform.Find ("Craft Panel").gameObject;
		initAttrFieldAndValue (panel, "S_EMPLOYEE_ABILITY_CRAFT");
		initAttrPoints (panel, e.craft, ptColorList[c++]);

		panel = abilityPanel.transform.Find ("Repair Panel").gameObject;
		initAttrFieldAndValue (panel, "S_EMPLOYEE_ABILITY_REPAIR");
		initAttrPoints (panel, e.repair, ptColorList[c++]);

		panel = abilityPanel.transform.Find ("Solicit Panel").gameObject;
		initAttrFieldAndValue (panel, "S_EMPLOYEE_ABILITY_SOLICIT");
		initAttrPoints (panel, e.solicit, ptColorList[c++]);

		// The sample panel only serves as a colour source, so it is removed once its colours are
		// read.
		Destroy (ptSamplePanel);

		if (bProcessEffect) {
			SoundManager.play ("generate_tavern_monster");
		}

		// Only the row whose index is total-1 re-enables the refresh button.
		if (index == total-1) {
			didFinishUpdateBlocks ();
		}

		// The panel is moved back to its origin after every row.
		displayPanel.transform.localPosition = new Vector2 (0f, 0f);
	}

	private void initAttrFieldAndValue(GameObject container, string fieldTextName) {
		float anchor_top = 5f;
		float marginX = 3f;
		GameObject lblField = container.transform.Find ("Field").gameObject;
		MyUtils.changeText (lblField, MyUtils.getString(fieldTextName)+":");
		if (GameManager.isAsiaLanguage()) {
			lblField.transform.localScale = new Vector2 (1f, 1f);
		}
		float fieldW = MyUtils.getActualWidth (lblField);
	}

	/// <summary>
	/// Draws one square per point, so a count of 0 or less draws nothing. Each square is 10 wide
	/// and 20 tall with a top-left pivot, placed at x = 5 + i*15, so 3 points sit at x = 5, 20 and
	/// 35.
	/// </summary>
	private void initAttrPoints(GameObject container, int number, Color color) {
		float top = 20f;
		float height = 10f;
		Transform parent = container.transform.Find ("Pts Panel");
		MyUtils.removeAllChildren (parent);

		for (int i=0, l=number; i<l; i++) {
			string spriteName = "white_block";
			GameObject pi = MyUtils.createImageGameObject (spriteName, null);
			pi.name = "Point";
			pi.transform.SetParent (parent.transform);

			pi.transform.localScale = new Vector2 (1f, 1f);
			MyUtils.setColor (pi, color);
			RectTransform rt = pi.GetComponent<RectTransform>();
			rt.pivot = new Vector2 (0f, 1f);
			rt.sizeDelta = new Vector2 (height, top);
			rt.anchorMin = new Vector2 (0, 1);
			rt.anchorMax = new Vector2 (0, 1);
			rt.transform.localPosition = new Vector2 (5f + i*(height+5f), -3f);
		}
	}

	/// <summary>
	/// Returns the index-th child of the display panel, or null when there are fewer children, so
	/// row order must match candidate order.
	/// </summary>
	private GameObject getBlockByIndex(int index) {
		int cnt = 0;
		foreach (Transform child in displayPanel.transform) {
			if (cnt == index) {
				return child.gameObject;
			}
			cnt++;
		}
		return null;
	}

	public void doRefresh() {
		// The cost of one gem is both the format argument of the prompt and the sub-message beside
		// the gem icon.
		int numReqGem = 1;
		string msg = MyUtils.getString ("S_CONFIRM_REFRESH_HR_EMPLOYEES", new object[] {
			numReqGem
		});
		Sprite iconSprite = MyUtils.getSpriteFromSheet ("icon_gem");
		string subMsg = numReqGem.ToString ();
		scene.confirmCust (msg, confirmedRefreshOk, null, iconSprite, subMsg);
	}

	private void confirmedRefreshOk() {
		processRefreshRoutine (1);
	}

	private void processRefreshRoutine(int reqGems) {
		int currentGem = GameData.instance.getGem();
		// Gems are spent only when the balance covers the cost; otherwise an alert and error sound
		// follow after a 0.1 s delay.
		bool bProcessor = currentGem >= reqGems;
		if (bProcessor) {
			GameData.instance.decreaseGem(reqGems);

			scene.showPlayerInfo(true);

			GameData.instance.generateHrEmployees();
			updateBlocks(true, 0.5f);

			// The timer resets after the new list is shown, so the countdown restarts from the
			// full 14400 seconds.
			GameData.instance.resetRefreshHrCenterTime();
			updateRefreshTime();
		}
		else {
			MyUtils.delayProcess (0.1f, () => {
				string msg = MyUtils.getString ("S_ALERT_GEM_IS_NOT_ENOUGH", new object[] {
					reqGems
				});
				scene.alert (msg);

				SoundManager.playError ();
			});
		}
	}

	public override void doClickBlock() {
		base.doClickBlock ();

		// The previous highlight is undone before selectedIdx is overwritten, or the old row would
		// stay dimmed.
		restoreSelectedBlockColor ();
		selectedIdx = -1;

		GameObject obj = EventSystem.current.currentSelectedGameObject;
		if (obj != null) {
			// The clicked object is taken to be a direct child of a row, whose Index label gives
			// the candidate position.
			GameObject parent = obj.transform.parent.gameObject;

			GameObject indexObj = parent.transform.Find("Index").gameObject;
			Text text = indexObj.GetComponent<Text>();
			selectedIdx = int.Parse(text.text);
			highlightSelectedBlockColor();

			List<Employee>  employees = GameData.instance.getHrEmployees();
			// The parsed index is bounds-checked against the live list before a hire cost is
			// looked up.
			if (selectedIdx >= 0 && selectedIdx < employees.Count) {
					Employee e = employees[selectedIdx];
					int cost = e.getHireCost();
					string text1 = MyUtils.getString("S_CONFIRM_HIRE_EMPLOYEE", new object[] { cost });
					Sprite sprite = MyUtils.getSpriteFromSheet ("icon_gold");
					string subMsg = cost.ToString();
					scene.confirmCust(text1, confirmedInviteOk, cancelInvite, sprite, subMsg);
			}
		}
		else {
			MyUtils.logWarning("there is no selected game object");
		}
	}

	private void confirmedInviteOk() {
		List<Employee> hrEmployees = GameData.instance.getHrEmployees();
		// The index is checked again because the list is read anew when the player confirms.
		if (selectedIdx >= 0 && selectedIdx < hrEmployees.Count) {
			Employee e = hrEmployees[selectedIdx];

			int currentMoney = GameData.instance.playerData.money;
			int cost = e.getHireCost();
			bool hasEnoughMoney = currentMoney >= cost;
			if (hasEnoughMoney) {
				// A false result from addEmployee leads to the maximum-employees alert, and below
				// player level 15 the message that names level 15 is used instead.
				bool bAdd = GameData.instance.addEmployee(e);
				if (bAdd) {
					SoundManager.play("welcome");

					GameData.instance.decreaseMoney(cost);
					scene.showPlayerInfo(true);

					if (MarketScene.instance != null) {
						Monster m = Monster.getInstance(Monster.Type.Employee, 1, true, false);
						m.style = e.style;
						MarketScene.instance.showHiredEmployee(m);
					}
					// After hiding, the hired candidate is removed by index and the rows are
					// rebuilt with a short stagger and no sound.
					hide (AnimationMode.Unknown, true);

					GameData.instance.removeHrEmployeeAt(selectedIdx);
					updateBlocks(false, 0.1f);
				}
				else {
					logWarning("can't add employee...");

					SoundManager.playError();

					string msg = MyUtils.getString("S_ALERT_EMPLOYEES_REACH_THE_MAXIMUM");
					if (GameData.instance.getPlayerLevel() < 15) {
						msg = MyUtils.getString("S_ALERT_EMPLOYEES_REACH_THE_MAXIMUM_REQ_LEVEL", new object[]{15});
					}
					scene.alert(msg);
				}

				selectedIdx = -1;
			}
			else {
				// Lacking money, the alert is deferred 0.1 s, and that deferred callback restores
				// the row opacity and clears the selection.
				MyUtils.delayProcess (0.1f, ()=>{
					scene.alert("S_ALERT_MONEY_IS_NOT_ENOUGH");
					SoundManager.playError();
					restoreSelectedBlockColor();
					selectedIdx = -1;
				});
			}
		}
		else {
			logWarning("index exceeds monsters list... " + selectedIdx);
		}
	}

	private void cancelInvite() {
		restoreSelectedBlockColor ();
		selectedIdx = -1;
	}

	private void restoreSelectedBlockColor() {
		// Full opacity marks an unselected row, while highlightSelectedBlockColor dims the
		// selected row to 0.8.
		if (selectedIdx >= 0) {
			GameObject obj = getBlockByIndex (selectedIdx);
			MyUtils.setOpacity (obj, 1f);
		}
	}

	private void highlightSelectedBlockColor() {
		if (selectedIdx >= 0) {
			GameObject obj = getBlockByIndex (selectedIdx);
			MyUtils.setOpacity(obj, 0.8f);
		}
	}
}
