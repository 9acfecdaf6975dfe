/*
 * Shows every material type as a grid six blocks wide with the owned count on each, and turns a
 * tap into either a choice or a detail dialog. `show` loads owned counts from GameData, picks a
 * title from the two mode flags and calls `updateDisplay`. `updateDisplay` queues the type codes
 * and builds one block per frame in a coroutine, or all at once when `bShowDataByIterator` is
 * false. Each block is placed from the running `total`, and `didFinishShowData` sizes the scroll
 * content from the row count. Types the player does not own get their count hidden and only raise
 * an alert when tapped.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MaterialListDialog : MyDialog {
    /// <summary>
    /// Number of grid columns; each block's width is the panel width divided by this.
    /// </summary>
    private const int NUMBER_PER_ROW = 6;
	private const float TOTAL_HEIGHT_OFFSET = 7f;
	private const float GAP_Y = 10f;
	
	public bool bForChoose = false;
	public bool bForExchange = false;

	/// <summary>
	/// Owned count per type, read once in `show`; a type missing from the map counts as not owned.
	/// </summary>
	private Dictionary<ItemMaterial.Type, int> materials;
	/// <summary>
	/// Queue of type codes still to draw, consumed from the front.
	/// </summary>
	private List<ItemMaterial.Type> remainDatas;
	/// <summary>
	/// Number of queue entries processed so far; it decides each block's grid cell.
	/// </summary>
	private int total;
	private float totalHeight;
	
	/// <summary>
	/// When true, blocks are created one per frame by a coroutine; otherwise all are created in one
	/// call.
	/// </summary>
	private bool bShowDataByIterator = true;
	
    // -----------------------------------------------------
	public MaterialListDialog() {
	}
	
	protected override void Awake() {
        base.Awake();
        this.templateBlock.SetActive(false);
	}

	public override bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true) {
        if(base.show(mode, bPlaySoundEffect)) {
	        this.materials = GameData.instance.getMaterials();
			
			MyUtils.removeAllChildren(this.displayPanel);

			// initializing title
			string titleKey = "S_MATERIAL_MENU_TITLE";
			if(this.bForChoose) {
				if(this.bForExchange) {
					titleKey = "S_MATERIAL_MENU_TITLE_FOR_EXCHANGER";
				}
				else {
					titleKey = "S_MATERIAL_MENU_TITLE_FOR_DUPLICATOR";
				}
			}
			string title = MyUtils.getString(titleKey);
			MyUtils.changeText(this.lblTitle, title);
			
			// start updating datas
			this.updateDisplay();
            // In coroutine mode, `totalHeight` here is the value from an earlier finished build (0
            // the first time); `didFinishShowData` sets it again when drawing ends.
            this.setContentHeight(this.totalHeight);
            this.displayPanel.transform.localPosition = new Vector2(0, 0);
			
	        return true;
        }

        return false;
	}
	
	public void updateDisplay() {
		// remove children of display panel.
		MyUtils.removeAllChildren(this.displayPanel);
		
		this.remainDatas = new List<ItemMaterial.Type>();
		// Type codes come in blocks of hundreds: category i starts at (i + 1) × 100. For example,
		// i = 2 gives 300 to 311 (12 entries). The four categories give 10 + 10 + 12 + 28 = 60
		// types; exchange mode drops the last one, leaving 32.
		int MATERIAL_CATEGORY_NUM = 4;
		if(bForExchange) {
			MATERIAL_CATEGORY_NUM--;
		}
		// reset reamainDatas
		for(int i = 0; i < MATERIAL_CATEGORY_NUM; ++i) {
			ItemMaterial.Type startType = (ItemMaterial.Type)((i + 1) * 100);
			int num = 10;
			if(i == 2) {
				num = 12;
			}
			else if(i == 3) {
				num = 28;
			}
			for(int j = 0; j < num; ++j) {
				ItemMaterial.Type type = (ItemMaterial.Type)(startType + j);
				this.remainDatas.Add(type);
			}
		}
		// reset total
		this.total = 0;
		
		// show all
		if(this.bShowDataByIterator) {
			StartCoroutine(this.showNextDataWithDelay());
		}
		else {
			this.showAllData();
		}
	}
	
	private IEnumerator<YieldInstruction> showNextDataWithDelay() {
		while(this.remainDatas.Count > 0) {
			this.showNextData();
			// Yields so that each block is created on a later frame.
			yield return new WaitForSeconds(0f);
		}
		this.didFinishShowData();
	}
	
	private void showAllData() {
		while(this.remainDatas.Count > 0) {
			this.showNextData();
		}
		this.didFinishShowData();
	}
	
	private void showNextData() {
		// initializing temporary data
		RectTransform recTrans = this.displayPanel.GetComponent<RectTransform>();
		int containerWidth = (int)recTrans.sizeDelta.x;
		RectTransform templateTrans = this.templateBlock.GetComponent<RectTransform>();
		// Integer division: a 600-wide panel gives 100-wide blocks, and any remainder is left
		// unused.
		int blockWidth = containerWidth / NUMBER_PER_ROW;
		int blockHeight = (int)templateTrans.sizeDelta.y;
		if(this.remainDatas != null && this.remainDatas.Count > 0) {
			ItemMaterial.Type mtype = this.remainDatas[0];
			Sprite sprite = ItemMaterial.getSpriteByType(mtype);
			
			// instantiate an material block
			GameObject obj = (GameObject)Instantiate(this.templateBlock);
			if(obj != null && sprite != null) {
				obj.name = "MaterialBlock";
				obj.transform.SetParent(this.displayPanel.transform);
				obj.SetActive(true);
				ItemMaterial matBlock = obj.GetComponent<ItemMaterial>();
				matBlock.type = mtype;
				
				GameObject image = obj.transform.Find("image").gameObject;
				MyUtils.changeSprite(image, sprite);
				
				GameObject lblNum = obj.transform.Find("number").gameObject;
				
				// position
				RectTransform blockTrans = obj.GetComponent<RectTransform>();
				blockTrans.sizeDelta = new Vector2(blockWidth, blockHeight);
				blockTrans.localScale = new Vector2(1, 1);
				// A top-left anchor and pivot make `localPosition` an offset from the panel's
				// top-left corner.
				blockTrans.anchorMin = new Vector2(0, 1);	// left-top
				blockTrans.anchorMax = new Vector2(0, 1);	// left-top
				blockTrans.pivot = new Vector2(0, 1);		// left-top
				// For example, with 100 × 80 blocks, `total` 7 lands in column 7 % 6 = 1 (x = 100)
				// and row 7 / 6 = 1 (y = -(80 + 10) = -90).
				float posX = (this.total % NUMBER_PER_ROW) * blockWidth;
				float posY = - (this.total / NUMBER_PER_ROW) * (blockHeight + GAP_Y);
				blockTrans.localPosition = new Vector2(posX, posY);
				
				// materials
				if(this.materials.ContainsKey(mtype)) {
					int num = this.materials[mtype];
					MyUtils.changeText(lblNum, num.ToString());
					lblNum.SetActive(true);
				}
				else {
					MyUtils.fillColor(image);
					MyUtils.changeText(lblNum, "0");
					lblNum.SetActive(false);
				}
			}
			// The counter advances and the entry is removed even when no block was set up, so both
			// drawing loops end.
			++this.total;
			this.remainDatas.RemoveAt(0);
		}
	}
	
	private void didFinishShowData() {
		// initializing temporary data
		RectTransform recTrans = this.displayPanel.GetComponent<RectTransform>();
		int containerWidth = (int)recTrans.sizeDelta.x;
		RectTransform templateTrans = this.templateBlock.GetComponent<RectTransform>();
		int blockWidth = containerWidth / NUMBER_PER_ROW;
		int blockHeight = (int)templateTrans.sizeDelta.y;
		// Rounds the row count up: 13 blocks give 2 full rows plus 1, so 3 rows. With 80-unit
		// blocks the height is then 3 × (80 + 10) + 7 = 277.
		int lastRow = this.total / NUMBER_PER_ROW;
        if(this.total % NUMBER_PER_ROW > 0) {
            ++lastRow;
        }
		this.totalHeight = lastRow * (blockHeight + GAP_Y) + TOTAL_HEIGHT_OFFSET;
        this.setContentHeight(this.totalHeight);
	}

	// ------------ logic to select a material block --------------
	public void doSelectMaterial() {
		// The clicked button itself carries the `ItemMaterial` component whose type `showNextData`
		// set.
		GameObject selObj = EventSystem.current.currentSelectedGameObject;

		if(selObj != null) {
			ItemMaterial matBlock = selObj.GetComponent<ItemMaterial>();
			if(GameScene.instance != null && matBlock != null) {
				// The count is read fresh from GameData, not from the `materials` map loaded in
				// `show`.
				int num = GameData.instance.getMaterialNumber(matBlock.type);
                if(num > 0) {
					// In choose mode the type goes back to GameScene; otherwise a detail dialog
					// opens at the block's position.
					if(this.bForChoose) {
						// select choosed material
						GameScene.instance.didChooseMaterial(matBlock.type);
					}
					else {
						// show detail dialog
						GameScene.instance.showMaterialInfoDlg(matBlock.type, matBlock.transform.position);
					}
				}
				else {
					// show alert
					GameScene.instance.alert("S_GROWL_MATERIAL_IS_LOCKED");
				}
			}
		}
		else {
			this.logWarning("there is no selected obj");
		}
	}
}
