/*
 * Lists every employee from GameData as a grid of three blocks per row, each cloned from a hidden
 * template, and totals their salaries as it goes. updateBlocks clears the panel, resets the
 * counters and starts showNextData, which lays out the head of remainList, removes it and starts
 * itself again after a yield until the list is empty. didFinishShowData then writes the salary
 * total. Clicking a block turns its child position back into an index into dataList, so block
 * order must match list order, and opens the info dialog for that employee.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;

public class EmployeeListDialog : MyDialog {
	
	[SerializeField]
	public GameObject totalSalaryPanel;
	
	/// <summary>
	/// Employees as returned by getEmployees; block i in displayPanel corresponds to dataList[i].
	/// </summary>
	protected List<Employee> dataList;
	/// <summary>
	/// Separate copy consumed from the front by showNextData, one employee per step.
	/// </summary>
	protected List<Employee> remainList;
	
	private Color blockColor;
	
	private List<GameObject> blocks = new List<GameObject>();
	/// <summary>
	/// Index of the last clicked block, or -1 when none matched.
	/// </summary>
	private int selectedIdx = -1;
	
	/// <summary>
	/// Blocks placed so far; it decides the next block's row and column and the content height.
	/// </summary>
	private int total;
	private int totalSalary;
	
	public EmployeeListDialog() {
		
	}
	
	protected override void Awake() {
		base.Awake();

		// The template stays inactive so it never shows; each clone is activated explicitly once
		// laid out.
		templateBlock.SetActive(false);
		
		blockColor = templateBlock.GetComponent<Image>().color;
	}
	
	protected override void Start() {
		base.Start();
		updateTotalSalary();
	}

	/// <summary>
	/// The title shows free hiring slots; for example, a maximum of 8 with 5 hired appends " (3)".
	/// </summary>
	protected override void initText () {
		string tmp = MyUtils.getString("S_EMPLOYEE_LIST_DLG_TITLE");
		int maxEmployee = GameData.instance.getMaxEmployeeNumber();
		int currEmployee = GameData.instance.getEmployees().Count;
		int remain = maxEmployee - currEmployee;
		tmp += " (" + remain + ")";
		MyUtils.changeText(lblTitle, tmp);
		
		GameObject field = totalSalaryPanel.transform.Find("Field").gameObject;
		GameObject value = totalSalaryPanel.transform.Find("Value").gameObject;
		GameObject icon = totalSalaryPanel.transform.Find("Icon").gameObject;
		GameObject period = totalSalaryPanel.transform.Find("Period").gameObject;
		
		MyUtils.changeText(field, MyUtils.getString("S_TOTAL_SALARY") + ":");
		MyUtils.changeText(period, "/" + MyUtils.getString("S_WEEK"));
		
		MyUtils.repositionFieldAndValueLabel(field, icon, 5f, false);
		MyUtils.repositionFieldAndValueLabel(field, value, 40f, false);
	}
	
	public override bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true) {
		if(base.show(mode, bPlaySoundEffect)) {
			updateBlocks();
			
			displayPanel.transform.localPosition = new Vector2(0 , 0);
			
			return true;
		}
		return false;
	}

	/// <summary>
	/// Clears the grid and resets the totals. With no employees it places a centred "no data" label
	/// instead of starting the build.
	/// </summary>
	public void updateBlocks(float interval = 0) {
		MyUtils.removeAllChildren(displayPanel);
		
		dataList = GameData.instance.getEmployees();
		remainList = new List<Employee>(dataList);
		total = 0;
		totalSalary = 0;
		
		if(remainList.Count > 0) {
			StartCoroutine(showNextData());
		}
		else {
			Vector2 parentSize = MyUtils.getBoundarySize(displayPanel.transform.parent);
			string text = MyUtils.getString("S_NO_DATA");
			GameObject warnLabel = MyUtils.createTextGameObject(text, MyColor.textColor, 32, TextAnchor.MiddleCenter);
			warnLabel.SetSize(new Vector2(400, 50));
			warnLabel.transform.SetParent(displayPanel.transform);
			warnLabel.transform.localPosition = new Vector2(parentSize.x/2, -parentSize.y/2);
		}
	}
	
	private void disableRefreshButton(GameObject btn) {
		MyUtils.disableButton(btn, false, null);
		foreach(Transform child in btn.transform) {
			MyUtils.grayscale(child);
		}
	}
	
	private void enableRefreshButton(GameObject btn) {
		MyUtils.enableButton(btn, false, null);
		foreach(Transform child in btn.transform) {
			MyUtils.resetMaterial(child.gameObject);
		}
	}
	
	/// <summary>
	/// Cell width is the content width divided by 3 in integer math, height is width + 20, and gapX
	/// splits the leftover; for example, cw 610 gives width 203 and gapX 0.5. Each call adds one
	/// block, then sets the content height from the current total.
	/// </summary>
	private IEnumerator showNextData() {
		RectTransform cprt = displayPanel.GetComponent<RectTransform>();
		float cw = cprt.sizeDelta.x;
		int numberPerRow = 3;
		int width = (int)cw / numberPerRow;
		int height = width + 20;
		
		float gapX = (cw - width * numberPerRow) / (numberPerRow - 1);
		
		if(remainList != null && remainList.Count > 0) {
			Employee e = remainList[0];
			totalSalary += e.salary;
			
			/**** setup block ****/
			GameObject block = (GameObject)Instantiate(templateBlock);
			block.transform.SetParent(displayPanel.transform);
			
			Vector2 blockSize = MyUtils.getBoundarySize(block);
			
			float offsetY = 15;
			
			GameObject picPanel = block.transform.Find("Picture Panel").gameObject;
			float picSize = MyUtils.getBoundarySize(picPanel).x;
			GameObject imgObj = e.createImageObj(picSize, "EmployeeImage", true);
			imgObj.transform.SetParent(picPanel.transform);
			imgObj.transform.localPosition = new Vector2(picSize/2, -picSize/2 + offsetY);
			
			GameObject salaryPanel = block.transform.Find("Salary Panel").gameObject;
			GameObject lblSalary = salaryPanel.transform.Find("Salary").gameObject;
			MyUtils.changeText(lblSalary, e.salary.ToString());
			
			GameObject notifyPanel = block.transform.Find("Notify Panel").gameObject;
			// The badge shows the employee's unspent ability points, but only when the employee
			// can still improve.
			if(e.abilityPts > 0 && !e.isFullAbility()) {
				GameObject label = notifyPanel.transform.Find("Text").gameObject;
				MyUtils.changeText(label, e.abilityPts.ToString());
				notifyPanel.SetActive(true);
			}
			else {
				notifyPanel.SetActive(false);
			}
			
			GameObject lblPeriod = salaryPanel.transform.Find("Period").gameObject;
			string period = "/" + MyUtils.getString("S_WEEK");
			MyUtils.changeText(lblPeriod, period);
			
			block.SetActive(true);
			
			MyUtils.repositionFieldAndValueLabel(lblSalary, lblPeriod, 0, false);
			
			Vector3 pos = salaryPanel.transform.localPosition;
			
			GameObject icon = salaryPanel.transform.Find("Icon").gameObject;
			float iconW = icon.GetWidth();
			float labelW = MyUtils.getActualWidth(lblSalary);
			float labelW2 = MyUtils.getActualWidth(lblPeriod);
			float salaryInfoW = iconW + labelW + labelW2;
			
			// The icon, salary and period widths are centred in the block: a 200-wide block with
			// 80 of content starts at 60. The panel is placed a block-width down, below the square
			// picture.
			float px = (blockSize.x - salaryInfoW)/2;
			
			Vector2 pSize = MyUtils.getBoundarySize(salaryPanel);
			salaryPanel.transform.localPosition = new Vector2(px, -blockSize.x);
			
			RectTransform rt = block.GetComponent<RectTransform>();
			rt.sizeDelta = new Vector2(width, height);
			rt.localScale = new Vector2(1, 1);
			rt.anchorMin = new Vector2(0, 1);
			rt.anchorMax = new Vector2(0, 1);
			rt.pivot = new Vector2(0, 1);
			
			// total 4 gives col 1 and row 1. With x = col*width + gapX*(col-1), column 0 sits at
			// -gapX and column 2 at 2*width + gapX.
			int col = total % numberPerRow;
			int row = total / numberPerRow;
			
			float x = col * width + gapX * (col-1);
			float y = -row * height;
			rt.localPosition = new Vector2(x, y);
			
			/**** do next ****/
			total ++;
			// The head is removed only after its block is built, so the next coroutine starts on
			// the following employee.
			remainList.RemoveAt(0);
			
			// The zero-second wait yields before the next block, so the grid fills one block per
			// step rather than in a single frame.
			yield return new WaitForSeconds(0);
			
			StartCoroutine(showNextData());
		}
		else {
			didFinishShowData();
		}
		
		/* set content size */
		int rows = total / numberPerRow;
		if(total % numberPerRow > 0) {
			rows ++;
		}
		float totalHeight = rows * height;
		setContentHeight(totalHeight);
	}
	
	/// <summary>
	/// Hook run once the last block is placed; subclasses can extend it.
	/// </summary>
	protected virtual void didFinishShowData() {
		updateTotalSalary();		
	}
	
	private void updateTotalSalary() {
		GameObject field = totalSalaryPanel.transform.Find("Period").gameObject;
		GameObject value = totalSalaryPanel.transform.Find("Value").gameObject;
		MyUtils.changeText(value, totalSalary.ToString());
		MyUtils.repositionFieldAndValueLabel(value, field, 3f, false);
	}
	
	/// <summary>
	/// Returns the block's position among displayPanel's children, or -1 when it is not a child.
	/// </summary>
	private int findBlockIndex(GameObject block) {
		int index = 0;
		foreach(Transform child in displayPanel.transform) {
            if(block == child.gameObject) {
				return index;
			}
			index ++;
		}
		return -1;
	}
	
	private GameObject getBlockByIndex(int index) {
		int cnt = 0;
		
		foreach(Transform child in displayPanel.transform) {
			if(cnt == index) {
				return child.gameObject;
			}
			cnt ++;
		}
		
		return null;
	}

	/// <summary>
	/// The selected object is a button inside a block, so its parent is the block. That block's
	/// child index is checked against dataList.Count before the info dialog opens.
	/// </summary>
	public override void doClickBlock() {
		base.doClickBlock();
		selectedIdx = -1;
		
		GameObject selected = EventSystem.current.currentSelectedGameObject;
		if(selected != null) {
			GameObject block = selected.transform.parent.gameObject;
			selectedIdx = findBlockIndex(block);
			
			if(selectedIdx >= 0 && selectedIdx < dataList.Count) {
				Employee e = dataList[selectedIdx];
				
				if(GameScene.instance != null) {
					GameScene.instance.showEmployeeInfoDlg(e);
				}
			}
		}
		else {
			MyUtils.logWarning("there is no selected game object");
		}
	}
	
	public void doEditTShirtLogo() {
		SoundManager.play("beep");
		
		log("edit t-shirt logo!");
		
		if(GameScene.instance != null) {
			GameScene.instance.showDrawTshirtDialog();
		}
	}

}
