/*
 * Shows one employee's portrait, name, daily salary, six ability bars and job toggles, and lets
 * the player rename the employee, spend ability points, switch jobs, fire the employee or open a
 * drawing dialog. show copies the employee's ability values into abilityValList and the point
 * budget into remainAbilityPts. Point edits change only these copies and tmpConsumedPts until
 * doFinishEdit writes them back and charges the points; doCancelEdit reloads them from the
 * employee. updateControlPanel switches between the job panel and the ability-edit panel, and
 * updateDisplay redraws everything from the copies, so each handler that changes them calls it
 * afterwards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;

public class EmployeeInfoDialog : MyDialog {

	[SerializeField]
	public GameObject picPanel;
	
	[SerializeField]
	public GameObject abilityControlPanel;

	[SerializeField]
	public GameObject jobControlPanel;
	
	[SerializeField]
	public GameObject abilityPanel;
	
	[SerializeField]
	public GameObject lblSalaryField;
	
	[SerializeField]
	public GameObject lblSalaryValue;
	
	[SerializeField]
	public GameObject lblPeriod;
	
	[SerializeField]
	public GameObject lblName;
	
	[SerializeField]
	public GameObject inputerName;
	
	[SerializeField]
	public GameObject btnDoneRename;
	
	[SerializeField]
	public GameObject btnEdit;
	
	[SerializeField]
	public GameObject btnFire;
	
	[SerializeField]
	public GameObject selectedBlockBG;
		
	[SerializeField]
	public GameObject iconNotfiy;
	
	[SerializeField]
	public GameObject btnDraw;
	
	private Employee employee;
	/// <summary>
	/// Point colours in ability order, read once from the children of "Point Sample Panel";
	/// updateDisplay indexes 0 to 5, so that panel needs at least six children.
	/// </summary>
	private List<Color> ptColorList = new List<Color>();
	/// <summary>
	/// True while the ability-edit panel is shown; only updateControlPanel sets it.
	/// </summary>
	private bool bEditing;
	/// <summary>
	/// Ability row that doIncrPoint and doDecrPoint act on, kept in 0..Count-1 by wrapping in the
	/// move handlers.
	/// </summary>
	private int selectedIndex;
	/// <summary>
	/// Points still unspent in the current edit; it starts at employee.abilityPts and moves one at
	/// a time between this and abilityValList.
	/// </summary>
	private int remainAbilityPts;
	/// <summary>
	/// Working copies of the abilities in the order stamina, move speed, cashier, craft, repair,
	/// solicit, matching getEmployeeAbilityByIndex and getSelectedAbilityPanel.
	/// </summary>
	private List<int> abilityValList = new List<int>();
	/// <summary>
	/// Drives the salary preview in updateDisplay; doFinishEdit and doCancelEdit set it back to
	/// zero.
	/// </summary>
	private int tmpConsumedPts;		// increased pts by editing
	
	public EmployeeInfoDialog() {

	}

	protected override void Awake() {
		base.Awake();
	}

	protected override void Start() {
		base.Start();
	}

	protected override void Update() {
		base.Update();
		
		if(Input.GetKeyUp(KeyCode.T)) {
			testing();
		}
	}
	
	/// <summary>
	/// Each ability panel and job block is found by child name, so renaming those children in the
	/// scene makes Find return null and the following .gameObject throw.
	/// </summary>
	protected override void initText() {
		MyUtils.changeText(lblTitle, MyUtils.getString("S_EMPLOYEE_INFO_DLG_TITLE"));
		MyUtils.changeText(lblPeriod, "/" + MyUtils.getString("S_DAY"));
		MyUtils.changeText(lblSalaryField, MyUtils.getString("S_SALARY") + ":");
		MyUtils.changeChildText(btnFire, MyUtils.getString("S_FIRE_EMPLOYEE"), "Text");
		MyUtils.changeChildText(btnEdit, MyUtils.getString("S_INCR_ABILITY"), "Text");
		
		GameObject container = abilityPanel.transform.Find("Stamina Panel").gameObject;
		initAttrFieldAndValue(container, "S_EMPLOYEE_ABILITY_STAMINA");
		
		container = abilityPanel.transform.Find("Move Speed Panel").gameObject;
		initAttrFieldAndValue(container, "S_EMPLOYEE_ABILITY_MOVE_SPEED");
		
		container = abilityPanel.transform.Find("Cashier Panel").gameObject;
		initAttrFieldAndValue(container, "S_EMPLOYEE_ABILITY_CASHIER");
		
		container = abilityPanel.transform.Find("Craft Panel").gameObject;
		initAttrFieldAndValue(container, "S_EMPLOYEE_ABILITY_CRAFT");
		
		container = abilityPanel.transform.Find("Repair Panel").gameObject;
		initAttrFieldAndValue(container, "S_EMPLOYEE_ABILITY_REPAIR");
		
		container = abilityPanel.transform.Find("Solicit Panel").gameObject;
		initAttrFieldAndValue(container, "S_EMPLOYEE_ABILITY_SOLICIT");
		
		
		// init job panel
		GameObject titleBlock = jobControlPanel.transform.Find("Title Block").Find("Text").gameObject;
		MyUtils.changeText(titleBlock, MyUtils.getString("S_EMPLOYEE_JOBS"));
		
		GameObject cashierBlock = jobControlPanel.transform.Find("Cashier Block").Find("Text").gameObject;
		MyUtils.changeText(cashierBlock, MyUtils.getString("S_EMPLOYEE_JOB_CASHIER"));
		
		GameObject craftBlock = jobControlPanel.transform.Find("Craft Block").Find("Text").gameObject;
		MyUtils.changeText(craftBlock, MyUtils.getString("S_EMPLOYEE_JOB_CRAFT"));
		
		GameObject repairBlock = jobControlPanel.transform.Find("Repair Block").Find("Text").gameObject;
		MyUtils.changeText(repairBlock, MyUtils.getString("S_EMPLOYEE_JOB_REPAIR"));
		
		GameObject solicitBlock = jobControlPanel.transform.Find("Solicit Block").Find("Text").gameObject;
		MyUtils.changeText(solicitBlock, MyUtils.getString("S_EMPLOYEE_JOB_SOLICIT"));
	}

    /// <summary>
    /// Returns false and changes nothing when base.show refuses. Otherwise it loads the employee,
    /// leaves edit mode, selects the first row and redraws.
    /// </summary>
    public bool show(Employee e) {
		if(base.show()) {

			employee = e;
			
			btnDraw.SetActive(GameManager.isFullVersion());
			
			// Colours are collected only on the first show, and the sample panel is then hidden so
			// it is not drawn; later shows skip this because the list is no longer empty.
			if(ptColorList.Count == 0) {
				// init color list
				GameObject colorSample = abilityPanel.transform.Find("Point Sample Panel").gameObject;
				foreach(Transform child in colorSample.transform) {
					Color c = MyUtils.getColor(child.gameObject);
					ptColorList.Add(c);
				}
				
				colorSample.SetActive(false);
			}
			
			selectedBlockBG.SetActive(false);
			
			abilityValList.Clear();
			
			// getEmployeeAbilityByIndex handles indexes 0 to 5 and returns 0 for any other, so
			// Employee.Ability.Count is expected to be six.
			for(int cnt=0; cnt<(int)Employee.Ability.Count; cnt++) {
				int val = getEmployeeAbilityByIndex(cnt);
				abilityValList.Add(val);
			}
			
			remainAbilityPts = employee.abilityPts;
			
			// Runs before updateDisplay so bEditing is false when the edit button's visibility is
			// decided there.
			updateControlPanel(false);
			
			selectedIndex = 0;
			
			updateSelectedBlockBgPos(selectedIndex);
			
			updateDisplay();
			
			return true;
		}
        return false;
    }
	
	/// <summary>
	/// Rebuilds the portrait on every call after removing the old one. The image is scaled as
	/// picSize/64, so a 128-wide panel gives scale 2. It is placed at the centre of a picSize
	/// square measured down from the panel origin and raised by 2.
	/// </summary>
	public void updatePictrue() {
		MyUtils.removeAllChildren(picPanel);
		
		float offsetY = 2;
		float picSize = MyUtils.getBoundarySize(picPanel).x;
		float scale = picSize / 64;
		
		GameObject imgObj = employee.createImageObj(picSize, "EmployeeImage", true);
		imgObj.transform.SetParent(picPanel.transform);
		imgObj.transform.localPosition = new Vector2(picSize/2, -picSize/2 + offsetY);
		imgObj.transform.localScale = new Vector2(scale, scale);
	}

    private void updateDisplay() {
		Employee e = employee;
		
		updatePictrue();

		MyUtils.changeText(lblName, e.name);

		// Each pending point adds 50/2 = 25 to the shown salary in integer math; for example, 3
		// pending points on a salary of 100 show 100 + 150/2 = 175.
		int salary = e.salary + tmpConsumedPts * 50 / 2;
		MyUtils.changeText(lblSalaryValue, salary.ToString());
		MyUtils.repositionFieldAndValueLabel(lblSalaryValue, lblPeriod, 5, false);
		
		// C# evaluates arguments left to right, so in each call below abilityValList[cnt] and
		// ptColorList[cnt++] read the same index before cnt advances.
		int cnt = 0;
		
		GameObject staminaPanel = abilityPanel.transform.Find("Stamina Panel").gameObject;
		initAttrPoints(staminaPanel, abilityValList[cnt], ptColorList[cnt++]);
		
		GameObject moveSpeedPanel = abilityPanel.transform.Find("Move Speed Panel").gameObject;
		initAttrPoints(moveSpeedPanel, abilityValList[cnt], ptColorList[cnt++]);
		
		GameObject cashierPanel = abilityPanel.transform.Find("Cashier Panel").gameObject;
		initAttrPoints(cashierPanel, abilityValList[cnt], ptColorList[cnt++]);
		
		GameObject craftPanel = abilityPanel.transform.Find("Craft Panel").gameObject;
		initAttrPoints(craftPanel, abilityValList[cnt], ptColorList[cnt++]);
		
		GameObject repairPanel = abilityPanel.transform.Find("Repair Panel").gameObject;
		initAttrPoints(repairPanel, abilityValList[cnt], ptColorList[cnt++]);
		
		GameObject solicitPanel = abilityPanel.transform.Find("Solicit Panel").gameObject;
		initAttrPoints(solicitPanel, abilityValList[cnt], ptColorList[cnt++]);
		
		GameObject field = abilityControlPanel.transform.Find("Remain Points Field").gameObject;
		GameObject value = abilityControlPanel.transform.Find("Remain Points Value").gameObject;
		MyUtils.changeText(field, MyUtils.getString("S_REMAIN_POINTS") + ":");
		MyUtils.changeText(value, remainAbilityPts.ToString());
		
		updateJobDisplay();
		
		// With full ability the edit button is hidden. Otherwise, outside edit mode it shows only
		// if points remain; during editing it stays as updateControlPanel left it, which is
		// hidden.
		if(employee.isFullAbility()) {
			btnEdit.SetActive(false);
		}
		else {
			if(!bEditing) {
				btnEdit.SetActive(remainAbilityPts > 0);
			}
		}
    }
	
	/// <summary>
	/// Sets the localized label of one ability row and, for Asian languages, resets the label's
	/// scale to 1.
	/// </summary>
	private void initAttrFieldAndValue(GameObject container, string fieldTextName) {
		float childOffsetX = 5;
		float childOffsetY = 3;
		
		GameObject field = container.transform.Find("Field").gameObject;
		MyUtils.changeText(field, MyUtils.getString(fieldTextName) + ":");
		
		if(GameManager.isAsiaLanguage()) {
			field.transform.localScale = new Vector2(1, 1);
		}
		
		float labelWidth = MyUtils.getActualWidth(field);
	}
	
	/// <summary>
	/// Replaces the row's blocks with number white 10x20 blocks tinted in color, anchored top-left
	/// at x = 5 + i*15; the third block (i = 2) sits at x = 35. A number of zero or less leaves the
	/// row empty.
	/// </summary>
	private void initAttrPoints(GameObject container, int number, Color color) {
		float height = 20;
		float width = 10;
		
		Transform pointContainer = container.transform.Find("Pts Panel");
		
		MyUtils.removeAllChildren(pointContainer);
		
		for(int i=0, child_num=number; i<child_num; i++) {
			string imageFileName = "white_block";
			GameObject image = MyUtils.createImageGameObject(imageFileName, null);
			image.name = "Point";
			image.transform.SetParent(pointContainer.transform);
			image.transform.localScale = new Vector2(1, 1);
			
			MyUtils.setColor(image, color);
			
			RectTransform imageRt = image.GetComponent<RectTransform>();
			imageRt.pivot = new Vector2(0, 1);
			
			imageRt.sizeDelta = new Vector2(width, height);
			
			imageRt.anchorMin = new Vector2(0, 1);
			imageRt.anchorMax = new Vector2(0, 1);
			
			imageRt.localPosition = new Vector2(5 + i * (width + 5), -3);
		}
	}
	
	/// <summary>
	/// Swaps the name label for a focused input field prefilled with the current name, and hides
	/// the close button until doFinishRename succeeds. It does nothing without a GameScene or an
	/// employee.
	/// </summary>
	public void doRename() {
		if(GameScene.instance != null && employee != null) {
			string currName = lblName.GetComponent<Text>().text;
			
			lblName.SetActive(false);
			
			inputerName.SetActive(true);
			
			EventSystem.current.SetSelectedGameObject(inputerName, null);
			
			btnDoneRename.SetActive(true);
			
			btnClose.SetActive(false);
			
			InputField input = inputerName.GetComponent<InputField>();
			input.text = currName;
		}
		else {
		}
	}
	
	/// <summary>
	/// The trimmed input is checked: an empty name growls, plays the error sound and leaves the
	/// input open. A non-empty name is stored on the employee, the label view is restored and the
	/// input is cleared.
	/// </summary>
	public void doFinishRename() {
		InputField input = inputerName.GetComponent<InputField>();
		string newName = input.text.Trim();
		
		if(string.IsNullOrEmpty(newName) == true) {
			scene.growl("S_GROWL_NAME_CANNOT_BE_EMPTY");
			SoundManager.playError();
		} else {
			employee.name = newName;
			
			showDisplayName();
			input.text = string.Empty;
		}
	}
	
	private void showDisplayName() {
		MyUtils.changeText(lblName, employee.name);
		
		lblName.SetActive(true);
		
		inputerName.SetActive(false);
		
		btnDoneRename.SetActive(false);
		
		btnClose.SetActive(true);
	}
	
	public void doEdit() {
		processClickButtonRoutine();
		
		updateControlPanel(true);
	}
	
	/// <summary>
	/// Only place that switches modes. Edit mode shows the ability controls and the row highlight
	/// and hides the job panel and edit button; leaving it refreshes the notify icon.
	/// </summary>
	private void updateControlPanel(bool val) {
		bEditing = val;
		
		btnEdit.SetActive(!bEditing);
		
		jobControlPanel.SetActive(!bEditing);
		
		abilityControlPanel.SetActive(bEditing);
		
		selectedBlockBG.SetActive(bEditing);
		
		if(bEditing) {
			GameObject field = abilityControlPanel.transform.Find("Remain Points Field").gameObject;
			GameObject value = abilityControlPanel.transform.Find("Remain Points Value").gameObject;
			// The field and value labels are realigned only on entering edit mode, since the panel
			// is inactive otherwise.
			MyUtils.repositionFieldAndValueLabel(field, value, 3f, true);
		} else {
			updateNotifyIcon();
		}
	}
	
	/// <summary>
	/// The blinking icon is shown only while unspent points remain. Coroutines on the icon's own
	/// MonoBehaviour are stopped and its opacity set to zero before blink is called again.
	/// </summary>
	private void updateNotifyIcon() {
		if(remainAbilityPts > 0) {
			MonoBehaviour behaviour = iconNotfiy.GetComponent<MonoBehaviour>();
			behaviour.StopAllCoroutines();
			MyUtils.setOpacity(iconNotfiy, 0.0f);
			iconNotfiy.SetActive(true);
			MyUtils.blink(iconNotfiy, 9999.0f, 0.5f);
		}
		else {
			iconNotfiy.SetActive(false);
		}
	}
	
	private int getEmployeeAbilityByIndex(int index) {
		int ability = 0;
		
		switch(index) {
		case 0:
			ability = employee.stamina;
			break;
		case 1:
			ability = employee.moveSpeed;
			break;
		case 2:
			ability = employee.cashier;
			break;
		case 3:
			ability = employee.craft;
			break;
		case 4:
			ability = employee.repair;
			break;
		case 5:
			ability = employee.solicit;
			break;
		}
		
		return ability;
	}
	
	/// <summary>
	/// Values above 10 are rejected with a warning and nothing changes. A value only replaces the
	/// stored one when it is larger, so abilities never drop here; stamina 4 with val 3 stays 4.
	/// </summary>
	private void setEmployeeAbilityByIndex(int index, int val) {
		if(val > 10) {
			logWarning("ability value exceed maximum!");
			return;
		}
		
		switch(index) {
		case 0:
			if(val > employee.stamina) employee.stamina = val;
			break;
		case 1:
			if(val > employee.moveSpeed) employee.moveSpeed = val;
			break;
		case 2:
			if(val > employee.cashier) employee.cashier = val;
			break;
		case 3:
			if(val > employee.craft) employee.craft = val;
			break;
		case 4:
			if(val > employee.repair) employee.repair = val;
			break;
		case 5:
			if(val > employee.solicit) employee.solicit = val;
			break;
		}
	}
	
	/// <summary>
	/// Index-to-panel mapping must stay in the same order as getEmployeeAbilityByIndex and the
	/// colour list.
	/// </summary>
	private GameObject getSelectedAbilityPanel(int index) {
		string selectedAbilityPanelName = null;
		
		switch(index) {
		case 0:
			selectedAbilityPanelName = "Stamina Panel";
			break;
		case 1:
			selectedAbilityPanelName = "Move Speed Panel";
			break;
		case 2:
			selectedAbilityPanelName = "Cashier Panel";
			break;
		case 3:
			selectedAbilityPanelName = "Craft Panel";
			break;
		case 4:
			selectedAbilityPanelName = "Repair Panel";
			break;
		case 5:
			selectedAbilityPanelName = "Solicit Panel";
			break;
		}
		
		Transform t = abilityPanel.transform.Find(selectedAbilityPanelName);
		return t.gameObject;
	}
	
	/// <summary>
	/// Moves the highlight to the selected row's local position, 2 units higher.
	/// </summary>
	private void updateSelectedBlockBgPos(int index) {
		GameObject selectedAbilityPanel = getSelectedAbilityPanel(index);
		Vector3 p = selectedAbilityPanel.transform.localPosition;
		p.y += 2;
		selectedBlockBG.transform.localPosition = p;
	}
	
	private void processClickButtonRoutine() {
		SoundManager.play("beep");
	}
	
	/// <summary>
	/// Writes the working values back, then charges the points spent. usedPts is read from
	/// employee.abilityPts before consumeAbilityPts runs; for example, 5 available with 2 left
	/// charges 3. tmpConsumedPts is cleared before updateDisplay so the preview bonus is dropped.
	/// An open list dialog is rebuilt so its point badges match.
	/// </summary>
	public void doFinishEdit() {
		if(GameScene.instance != null) {
			processClickButtonRoutine();
			
			for(int cnt=0; cnt<abilityValList.Count; cnt++) {
				setEmployeeAbilityByIndex(cnt, abilityValList[cnt]);
			}
			
			int usedPts = employee.abilityPts - remainAbilityPts;
			employee.consumeAbilityPts(usedPts);
			
			GameScene.instance.updateEmployee(employee);
			
			tmpConsumedPts = 0;

			updateControlPanel(false);
			
			updateDisplay();
			
			if(GameScene.instance.employeeListDlg.isVisible()) {
				GameScene.instance.employeeListDlg.updateBlocks();
			}
		}
		else {
			logWarning("gameScnee is null!");
		}
	}
	
	/// <summary>
	/// Discards pending changes by reloading the values and budget from the employee, then leaves
	/// edit mode.
	/// </summary>
	public void doCancelEdit() {
		processClickButtonRoutine();
		
		abilityValList.Clear();
		
		for(int cnt=0; cnt<(int)Employee.Ability.Count; cnt++) {
			int val = getEmployeeAbilityByIndex(cnt);
			abilityValList.Add(val);
		}
		
		remainAbilityPts = employee.abilityPts;
		tmpConsumedPts = 0;
		
		
		updateControlPanel(false);
		
		updateDisplay();
	}
	
	/// <summary>
	/// Moving up from row 0 wraps to the last row (5 with six abilities).
	/// </summary>
	public void doMoveUpSelectedBlock() {
		processClickButtonRoutine();
		
		if(selectedIndex > 0) {
			selectedIndex --;
		}
		else {
			selectedIndex = (int)Employee.Ability.Count - 1;
		}
		
		updateSelectedBlockBgPos(selectedIndex);
	}
	
	/// <summary>
	/// Moving down from the last row wraps back to row 0.
	/// </summary>
	public void doMoveDownSelectedBlock() {
		processClickButtonRoutine();
		
		if(selectedIndex < (int)Employee.Ability.Count - 1) {
			selectedIndex ++;
		}
		else {
			selectedIndex = 0;
		}
		
		updateSelectedBlockBgPos(selectedIndex);
	}
	
	/// <summary>
	/// An increment needs a remaining point and a value below 10, the same cap
	/// setEmployeeAbilityByIndex enforces. Either failure plays the error sound.
	/// </summary>
	public void doIncrPoint() {
		int activeAbilityPanelIndex = selectedIndex;
		
		if(remainAbilityPts > 0) {
			if(abilityValList[activeAbilityPanelIndex] < 10) {
				remainAbilityPts --;
				abilityValList[activeAbilityPanelIndex] ++;
				
				tmpConsumedPts ++;
				
				updateDisplay();
	
				SoundManager.play("beep3");
				
			} else {
				SoundManager.playError();
			}
		}
		else {
			SoundManager.playError();
		}
	}
	
	/// <summary>
	/// Only points added in this session can be removed: the working value is compared with the
	/// employee's stored value, so it never falls below the original.
	/// </summary>
	public void doDecrPoint() {
		int activeAbilityPanelIndex = selectedIndex;
		
		int currVal = getEmployeeAbilityByIndex(activeAbilityPanelIndex);
		
		if(abilityValList[activeAbilityPanelIndex] > currVal) {
			abilityValList[activeAbilityPanelIndex] --;
			remainAbilityPts ++;
			
			tmpConsumedPts --;
			
			updateDisplay();
			
			SoundManager.play("beep2");
		}
		else {
			SoundManager.playError();
		}
	}
	
	/// <summary>
	/// After confirmation the employee is removed from GameData first. If a sprite exists, it and
	/// its monster leave the scene, and the monster fades out over 2 seconds. The dialog then
	/// hides, and the list dialog is shown again if it was visible.
	/// </summary>
	public void doFire() {
		processClickButtonRoutine();
		
		string confirm = MyUtils.getString("S_CONFIRM_FIRE_EMPLOYEE");
		
		scene.confirm(confirm, ()=>{
			GameData.instance.removeEmployee(employee);
			EmployeeSprite e = GameScene.instance.findEmployeeSpriteByData(employee);
			if(e != null) {
				MonsterSprite m = e.getSelfMonster();
				GameScene.instance.removeEmployee(e);
				GameScene.instance.removeMonster(m, false);
				SoundManager.play("you_are_fired");
				m.deactivate();
				m.fadeOut(2f, true);
			}
			
			hide();
			
			if(GameScene.instance.employeeListDlg.isVisible()) {
				GameScene.instance.showEmployeeListDlg();
			}
		});
	}
	
	/// <summary>
	/// The job comes from the clicked button's MyObject.custValue cast to Employee.Job, and
	/// switchJob reports whether it was enabled. The repair tip growls only while the count
	/// returned by increaseTipCount is at most 3.
	/// </summary>
	public void doSwitchJob() {
		processClickButtonRoutine();
		
		GameObject btn = MyUtils.getSelectedGUI();
		MyObject myObject = btn.GetComponent<MyObject>();
		int clickedBlockValue = myObject.custValue;
		
		Employee.Job job = (Employee.Job)clickedBlockValue;
		bool canEnable = employee.switchJob(job);
		
		updateJobDisplay();
		
		if(job == Employee.Job.Repair) {
			if(canEnable) {
				string text = "S_GROWL_EMPLOYEE_REPAIR_NOTIFY";
				if(GameData.instance.increaseTipCount(text, 99) <= 3) {
					scene.growl(text);
				}
			}
		}
	}
	
	/// <summary>
	/// employee.job is a bit set; each job's icon is shown when its bit is present, so several jobs
	/// can be on at once.
	/// </summary>
	private void updateJobDisplay() {
		int job = employee.job;
		
		bool bLearnCashier = (job & (int)Employee.Job.Cashier) > 0;
		bool bLearnCraft = (job & (int)Employee.Job.Craft) > 0;
		bool bLearnRepair = (job & (int)Employee.Job.Repair) > 0;
		bool bLearnSolicit = (job & (int)Employee.Job.Solicit) > 0;
		
		updateJobBlock("Cashier", bLearnCashier);
		updateJobBlock("Craft", bLearnCraft);
		updateJobBlock("Repair", bLearnRepair);
		updateJobBlock("Solicit", bLearnSolicit);
	}
	
	/// <summary>
	/// The block is looked up as "&lt;jobName&gt; Block" and a missing block only logs a warning;
	/// its Button and Icon children are not checked.
	/// </summary>
	private void updateJobBlock(string jobName, bool bEnable) {
		string blockName = jobName + " Block";
		Transform jobBlock = jobControlPanel.transform.Find(blockName);
		if(jobBlock != null) {
			Transform button = jobBlock.Find("Button");
			Transform icon = button.Find("Icon");
			icon.gameObject.SetActive(bEnable);
		}
		else {
			logWarning("cannot find block by name: " + blockName);
		}
	}
	
	/// <summary>
	/// Opens the drawing dialog only in the full version; show also hides btnDraw otherwise.
	/// </summary>
	public void doDraw() {
		if(GameManager.isFullVersion()) {
			GameScene.instance.showDrawMonsterDialog(employee);
		}
		else {
			logWarning("it's not full version!");
		}
	}
	
	private void testing() {
		
	}

}
