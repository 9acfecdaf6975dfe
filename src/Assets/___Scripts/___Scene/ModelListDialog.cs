/*
 * Pages through custom monster images listed by the server, nine per page in rows of three, and
 * lets the player filter by category, sort mode or author, zoom into one image, and buy it with
 * gems or download it to local storage. show resets page, category and sort mode and calls
 * loadData, which requests one page from ConnManager and, in its callback, stores the JSON array
 * and calls updateDisplay. updateDisplay starts one staggered coroutine per entry through
 * createBlock, and the block at the last index calls didFinishUpdateBlocks to settle the paging
 * buttons and the content height. The navigation handlers change the shared page, category and
 * sortingMode fields before reloading, because loadData reads them directly. Purchases go from
 * doPurchase through a confirmation either to saveCustPngFile alone or to confirmedPurchase, which
 * first charges gems.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using LitJson;

/// <summary>
/// Uses members it does not declare (templateBlock, displayPanel, content, mask, scene, lblTitle,
/// tutorialPanel), so they come from MyDialog.
/// </summary>
public class ModelListDialog : MyDialog {

	/* Constant */
	public enum Category { TheOthers, Purchased, YourWorks, ByAuthor };
	/// <summary>
	/// doSwitchSorting increments this value and wraps after ByDownload, and loadData sends its
	/// integer value to the server.
	/// </summary>
	public enum SortingMode { ByTime, ByDownload };
	/// <summary>
	/// A page that returns fewer entries than this is treated as the last page in
	/// didFinishUpdateBlocks.
	/// </summary>
	public const int NUMBER_PER_PAGE = 9;
	/// <summary>
	/// Grid column count: block index 4 lands in column 4 % 3 = 1 and row 4 / 3 = 1.
	/// </summary>
	public const int NUMBER_PER_ROW = 3;
	/// <summary>
	/// Once the URL-keyed sprite cache reaches this size, one entry is removed before a new one is
	/// added.
	/// </summary>
	private const int MAX_CACHED_IMAGES = 45;
	
	/* Reference GameObject */
	public GameObject btnNext;
	public GameObject btnPrev;
	public GameObject pagePanel;
	public GameObject sortingPanel;
	public GameObject categoryPanel;
	public GameObject inputPanel;
	public GameObject zoomInPanel;
	public GameObject rewardPanel;
	public GameObject lblNewDownloads;
	public GameObject btnEarnReward;
	public GameObject lblEarnedMoney;
	private SortingMode sortingMode;
	private Category category;
	private List<GameObject> blocks = new List<GameObject>();
	private Color blockColor;
	/// <summary>
	/// Index into dataList for the clicked block, taken from its MyCustValue.num1. A value of -1
	/// means nothing is selected.
	/// </summary>
	private int selectedIdx = -1;
	/// <summary>
	/// Entry count of the current page. It identifies the last block coroutine and detects a short
	/// (last) page.
	/// </summary>
	private int total = 0;
	/// <summary>
	/// -1 means the last page is not yet known. It is set once an empty page or a short page is
	/// seen.
	/// </summary>
	private int totalPage = -1;
	private GameObject selectedBlock;
	/// <summary>
	/// Records whether the clicked block showed its Purchased label, which lets doPurchase skip the
	/// gem charge.
	/// </summary>
	private bool bDidPurchased;
	/* data */
	private int page = 0;
	/// <summary>
	/// Null while a request is in flight and after a reply with no data. Both cases make
	/// updateDisplay show the no-data label.
	/// </summary>
	private List<JsonData> dataList = null;
	private string uid;
	/// <summary>
	/// Maps a file URL to its downloaded sprite, so revisiting a page skips the web request.
	/// </summary>
	private Dictionary<string, Sprite> webImgCache = new Dictionary<string, Sprite>();
	/// <summary>
	/// Read by processEscFunc to decide whether Escape closes the zoom-in panel.
	/// </summary>
	private bool bShowingZoomInPic = false;

	protected override void Awake() {
		base.Awake();
		
		// The template is kept inactive, so clones made from it in _createBlock start hidden until
		// their image is ready.
		this.templateBlock.SetActive(false);
		this.blockColor = this.templateBlock.GetComponent<Image>().color;
	}

	protected override void Start() {
		base.Start();
	}
		
	protected override void Update() {
		base.Update();

		// Enter submits the author query only while the Inputer field has focus, so Enter pressed
		// elsewhere does nothing here.
		if (Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter)) {
			GameObject selected = MyUtils.getSelectedGUI();
			GameObject fld = this.inputPanel.transform.Find("Inputer").gameObject;
			if (selected == fld) {
				this.doQueryAuthor();
			}
		}
	}

	protected override void initText() {
		base.initText();

		string text = MyUtils.getString("S_MODEL_LIST_DLG_TITLE");
		MyUtils.changeText(this.lblTitle, text);

		text = MyUtils.getString("S_MODE_LIST_SORTING")+":";
		GameObject obj = this.sortingPanel.transform.Find("Field").gameObject;
		MyUtils.changeText(obj, text);
		text = MyUtils.getString("S_MODE_LIST_CATEGORY")+":";
		obj = this.categoryPanel.transform.Find("Field").gameObject;
		MyUtils.changeText(obj, text);
		text = MyUtils.getString("S_PLAYER_ID")+":";
		obj = this.inputPanel.transform.Find("Field").gameObject;
		MyUtils.changeText(obj, text);
		text = MyUtils.getString("S_NEW_DOWNLOADS")+":";
		obj = this.rewardPanel.transform.Find("Field").gameObject;
		MyUtils.changeText(obj, text);

		text = MyUtils.getString("S_REWARD_2");
		Transform trans = this.btnEarnReward.transform.Find("Text");
		MyUtils.changeText(trans, text);
	}

	private void updatePageDisplay() {
		Transform trans = this.pagePanel.transform.Find("Text");
		// page is zero-based, but the label is one-based, so page 0 shows "1".
		MyUtils.changeText(trans, (this.page + 1).ToString());
	}

	private void updateSortingDisplay() {
		string text = null;
		// Maps the sort mode to a string key, which is then localized through MyUtils.getString.
		switch (this.sortingMode) {
			case SortingMode.ByTime: text = "S_MODE_LIST_SORTING_BY_TIME"; break;
			case SortingMode.ByDownload: text = "S_MODE_LIST_SORTING_BY_DOWNLOAD"; break;
		}
		text = MyUtils.getString(text);
		Transform trans = this.sortingPanel.transform.Find("Value");
		MyUtils.changeText(trans, text);
	}

	private void updateCategoryDisplay() {
		string text = null;
		switch (this.category) {
			case Category.TheOthers: text = "S_MODE_LIST_CATEGORY_ALL_WORKS"; break;
			case Category.Purchased: text = "S_MODE_LIST_CATEGORY_THE_PURCHASED"; break;
			case Category.YourWorks: text = "S_MODE_LIST_CATEGORY_YOUR_WORKS"; break;
			case Category.ByAuthor: text = "S_MODE_LIST_CATEGORY_THE_BY_AUTHOR"; break;
		}
		text = MyUtils.getString(text);
		Transform trans = this.categoryPanel.transform.Find("Value");
		MyUtils.changeText(trans, text);
	}

	/// <summary>
	/// Runs only if the base dialog agrees to show. It then resets to the first page of TheOthers
	/// sorted by time, hides the author and reward panels, and reloads. It returns false without
	/// touching any state if the base refuses.
	/// </summary>
	public override bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true) {
		if (base.show(mode, bPlaySoundEffect)) {
			this.uid = UserPref.getUserId();
			this.category = Category.TheOthers;
			this.sortingMode = SortingMode.ByTime;
			this.page = 0;
			// Resetting to -1 means no last page is assumed until new data arrives.
			this.totalPage = -1;
			this.updatePageDisplay();
			this.updateCategoryDisplay();
			this.updateSortingDisplay();
			this.hideZoomInPicture();
			this.sortingPanel.SetActive(true);
			this.inputPanel.SetActive(false);
			this.rewardPanel.SetActive(false);
			this.lblEarnedMoney.SetActive(false);

			this.loadData();
			return true;
		}
		return false;
	}

	/// <summary>
	/// dataList is cleared and input is blocked with the mask and loading animation until the reply
	/// arrives. The callback ignores the result flag: any non-null data is used as the array,
	/// otherwise the empty view is shown.
	/// </summary>
	private void loadData(string author = null) {
		this.dataList = null;
		this.scene.showLoadingAnim(isBlock:true);
		this.mask.SetActive(true);
		Singleton<ConnManager>.Instance.loadAllCustImageMonsters(uid, this.page, (int)this.category, (int)this.sortingMode, author, (bool result, int respCode, JsonData data) => {
			this.scene.hideLoadingAnim();
			this.mask.SetActive(false);
			if (data != null) {
				this.dataList = data.AsArray;
			}
			this.updateDisplay();
		});
	}
	
	// Update display with data
	public void updateDisplay(float interval = .01f) {
		// The old blocks are destroyed and the panel scrolled back to the top before the new page
		// is drawn.
		MyUtils.removeAllChildren(this.displayPanel);
		this.displayPanel.transform.localPosition = new Vector2(0, 0);
		
		if (this.dataList != null && this.dataList.Count > 0) {
			this.total = this.dataList.Count;
			// Generate all of items in the page
			int idx = 0;
			foreach (JsonData jsondata in this.dataList) {
				// Blocks appear one after another, for example entry 8 with the default 0.01 s
				// interval waits 0.08 s.
				float delay = idx * interval;
				this.createBlock(jsondata, delay, idx);
				idx++;
			}

			// Disable the control
			if (interval > 0) {
				// Paging is locked while blocks stream in. didFinishUpdateBlocks unlocks it when
				// the last block is built.
				this.disableButton(this.btnPrev);
				this.disableButton(this.btnNext);
			}
		} else {
			// An empty page becomes the page count. For example, an empty page 2 sets totalPage to
			// 2 and disables Next, and Prev is also disabled only on page 0.
			this.totalPage = this.page;
			this.disableButton(this.btnNext);
			if (this.page == 0) {
				this.disableButton(this.btnPrev);
			}

			// hmmm....no data here
			Vector2 boundarySize = MyUtils.getBoundarySize(this.displayPanel.transform.parent);
			string msg = MyUtils.getString("S_NO_DATA");
			GameObject lbl = MyUtils.createTextGameObject(msg, MyColor.textColor, fontSize:32, anchor:TextAnchor.MiddleCenter);
			lbl.SetSize(new Vector2(400, 50));
			lbl.transform.SetParent(this.displayPanel.transform);
			// Centres the label within the parent's bounds. y is negative because children are
			// laid out downward from the top-left.
			lbl.transform.localPosition = new Vector2(boundarySize.x / 2f, -boundarySize.y / 2f);
			lbl.transform.localScale = Vector2.one;
		}
	}
	
	/// <summary>
	/// Called by the coroutine of the block with the last index, once every block of the page has
	/// been laid out.
	/// </summary>
	private void didFinishUpdateBlocks(float blockH, float padding) {
		this.updatePrevNextButtons();
		// The buttons were just set with the old totalPage, so on a short page Next is disabled
		// here explicitly. For example, 5 entries on page 1 sets totalPage to 2.
		if (this.total < NUMBER_PER_PAGE) {
			this.totalPage = this.page + 1;
			this.disableButton(this.btnNext);
		}
		// Row count is total / 3 rounded up: 7 entries give 2 + 1 = 3 rows and a height of
		// 3*blockH + 2*padding.
		int size = this.total / NUMBER_PER_ROW + (this.total % NUMBER_PER_ROW > 0 ? 1 : 0);
		float maxSize = size * blockH + (size - 1) * padding;
		this.setContentHeight(maxSize);

		// The tutorial check is delayed 0.4 s, after the blocks have appeared.
		MyUtils.delayProcess(0.4f, attemptShowTutorialPanel);
	}

	/// <summary>
	/// Shows the tutorial only while its stored tip count is below 1, and only if the panel is not
	/// already open. The count is increased before showing.
	/// </summary>
	private void attemptShowTutorialPanel() {
		if (this.tutorialPanel != null) {
			if (!this.tutorialPanel.activeInHierarchy) {
				string type = "ModelListDialog_Tutorial";
				int count = GameData.instance.getTipCount(type);
                if (count < 1) {
					GameData.instance.increaseTipCount(type, 99);
					this.showTutorialPanel();
				}
			}
		}
	}

	/// <summary>
	/// Greys every direct child, such as the icon and label. enableButton undoes this by resetting
	/// their materials.
	/// </summary>
	private void disableButton(GameObject btn) {
		MyUtils.disableButton(btn);
		foreach (Transform t in btn.transform) {
			MyUtils.grayscale(t);
		}
	}

	private void enableButton(GameObject btn) {
		MyUtils.enableButton(btn);
		foreach (Transform t in btn.transform) {
			MyUtils.resetMaterial(t.gameObject);
		}
	}
	
	public void createBlock(JsonData jsonData, float delay, int index) {
		StartCoroutine(this._createBlock(jsonData, delay, index));
	}
	
	/// <summary>
	/// Waits out the stagger delay, clones the template, positions it in the grid, and fills it
	/// from the JSON entry. The block stays hidden until its custom image is available.
	/// </summary>
	private IEnumerator _createBlock(JsonData jsonData, float delay, int index) {
		yield return new WaitForSeconds(delay);
		
		float panelH = MyUtils.getBoundarySize(this.displayPanel).y;
		Vector2 blockSize = MyUtils.getBoundarySize(this.templateBlock);
		float padding = 10;
		Vector2 pos = Vector2.zero;
		
		// Get parameters here
		IDictionary<string,JsonData> jobj = jsonData.AsObject;
		string authorUid = jobj["uid"].AsString;
		string filename = jobj["filename"].AsString;
		int monsterType = jobj["monster_type"].AsInt;
		int monsterStyle = jobj["monster_style"].AsInt;
		int downloadNum = jobj["download"].AsInt;
		string fileUrl = jobj["file_url"].AsString;

		// Initialize game object
		GameObject block = GameObject.Instantiate(this.templateBlock) as GameObject;
		block.name = "Block";
		block.transform.SetParent(this.displayPanel.transform);
		// Example with 200-wide blocks and padding 10: index 4 gives x = 1 * 210 = 210 and y = 1 *
		// -210 = -210, so the second column of the second row.
		float x = index % NUMBER_PER_ROW * (blockSize.x + padding);
		float y = index / NUMBER_PER_ROW * ( - (blockSize.y + padding));
		block.transform.SetParent(this.displayPanel.transform);
		block.transform.localScale = new Vector2(1f, 1f);
		block.transform.localPosition = new Vector2(x, y);
		block.SetActive(false);
		MyCustValue custVal = block.GetComponent<MyCustValue>();
		// num1 links the block back to its dataList entry for doClickBlock. num2 keeps the style
		// for doSwitchDisplay.
		custVal.num1 = index;
		custVal.num2 = monsterStyle;

		GameObject picPanel = block.transform.Find("Picture Panel").gameObject;
		float panelSize = MyUtils.getBoundarySize(picPanel).x;

		GameObject custImgObj = picPanel.transform.Find("Cust Image").gameObject;
		float picSize = MyUtils.getBoundarySize(custImgObj).x;
		
		// Style 0 has no overlay, so the image is built with style 1 only to exist, and then
		// hidden.
		int aStyle = (monsterStyle == 0) ? 1 : monsterStyle;
		GameObject picObj = Monster.createImageObjByType((Monster.Type)monsterType, aStyle, Color.white, picSize);
		picObj.name = "MonsterImage";
		picObj.transform.SetParent(picPanel.transform);
		picObj.transform.localPosition = new Vector2(panelSize/2, -panelSize/2);
		if (monsterStyle == 0) {
			picObj.SetActive(false);
		}

		// On a cache hit, the block is shown at once with the stored sprite.
		if (this.webImgCache.ContainsKey(fileUrl)) {
			block.SetActive(true);
			Sprite sprite = this.webImgCache[fileUrl];
			MyUtils.changeSprite(custImgObj, sprite);
			MyUtils.setOpacity(custImgObj, 1);
		}else {
			// The success callback can arrive after a page change has destroyed the block. The
			// Unity null checks guard that case before the block is shown and its sprite cached.
			MyUtils.getWebImage(fileUrl, custImgObj, () => {
				if (block != null) {
					block.SetActive(true);
					if (custImgObj != null && custImgObj.activeInHierarchy) {
						MyUtils.setOpacity(custImgObj, 1);
						if (!this.webImgCache.ContainsKey(fileUrl)) {
							// At the cap, the first key the dictionary enumeration yields is
							// removed to make room.
							if (this.webImgCache.Count >= MAX_CACHED_IMAGES) {
								string removeKey = null;
								foreach (string key in this.webImgCache.Keys) {
									removeKey = key;
									break;
								}
								this.webImgCache.Remove(removeKey);	
							}
							Image aimg = custImgObj.GetComponent<Image>();
							this.webImgCache.Add(fileUrl, aimg.sprite);
						}
					}
				}
			}, () => {
				// On failure the block is never activated, so it stays invisible on the page.
				this.logWarning("cannot get the web image: " + fileUrl);
			});
		}
		// Moving the custom image to the last sibling draws it above the monster image added
		// earlier.
		custImgObj.transform.SetAsLastSibling();

		GameObject authorObj = block.transform.Find("Author").gameObject;
		MyUtils.changeText(authorObj, authorUid);

		GameObject downloadObj = block.transform.Find("Download Number").gameObject;
		MyUtils.changeText(downloadObj, downloadNum.ToString());

		GameObject purchasedPanel = block.transform.Find("Purchased Panel").gameObject;
		// The Purchased label is shown when a local purchase key exists for this author and file,
		// or when browsing the Purchased category.
		if (this.isCustImgExisted(authorUid, filename) || this.category == Category.Purchased) {
			string text = MyUtils.getString("S_PURCHASED");
			GameObject txtobj = purchasedPanel.transform.Find("Text").gameObject;
			MyUtils.changeText(txtobj, text);
			purchasedPanel.SetActive(true);
		}else {
			purchasedPanel.SetActive(false);
		}

		GameObject yourWorksPanel = block.transform.Find("YourWorks Panel").gameObject;
		// Marks entries whose author uid equals the player's own uid.
		if (this.uid.CompareTo(authorUid) == 0) {
			string text = MyUtils.getString("S_MODE_LIST_CATEGORY_YOUR_WORKS");
			GameObject txtobj = yourWorksPanel.transform.Find("Text").gameObject;
			MyUtils.changeText(txtobj, text);
			yourWorksPanel.SetActive(true);
		}else {
			yourWorksPanel.SetActive(false);
		}

		// resize the panel
		float descH = MyUtils.getActualHeight(this.content);
		RectTransform cprt = this.content.GetComponent<RectTransform>();
		cprt.sizeDelta = new Vector2(cprt.sizeDelta.x, descH);
		cprt.SetLeftTopPosition(new Vector2(0, -3));

		// Relies on total being set before the coroutines start. The block with index total-1
		// finishes the page.
		if (index == this.total - 1) {
			this.didFinishUpdateBlocks(blockSize.y, padding);
		}
	}

	private GameObject getBlockByIndex(int index) {
		int idx = 0;
		foreach (Transform t in this.displayPanel.transform) {
			if (idx == index) {
				return t.gameObject;
			}
			idx++;
		}
		return null;
	}

	/// <summary>
	/// Next is disabled only on a known last page. While totalPage is -1, page never equals -2, so
	/// Next stays enabled. For example, totalPage 3 with page 2 disables it.
	/// </summary>
	private void updatePrevNextButtons() {
		// the max page...
		if (this.page == this.totalPage - 1) {
			// Let the next button disabled...
			this.disableButton(this.btnNext);
		}else {
			this.enableButton(this.btnNext);
		}
		if (this.page == 0) {
			// Let the prev button disabled
			this.disableButton(this.btnPrev);
		}else {
			this.enableButton(this.btnPrev);
		}
	}

	/// <summary>
	/// Increments without a bound: only the disabled Next button keeps it from going past the last
	/// page. The author text is passed again, so ByAuthor paging keeps its filter.
	/// </summary>
	public void doNextPage() {
		SoundManager.playClickButton();
		this.page++;
		this.updatePageDisplay();
		string author = this.getInputtedAuthor();
		this.loadData(author);
		this.updatePrevNextButtons();
	}

	public void doPrevPage() {
		SoundManager.playClickButton();
		if (this.page > 0) {
			this.page--;
			this.updatePageDisplay();
			string author = this.getInputtedAuthor();
			this.loadData(author);
			this.updatePrevNextButtons();
		}
	}

	public void doSwitchSorting() {
		SoundManager.playClickButton();
		// Cycles ByTime, ByDownload, then back to ByTime, and restarts from page 0.
		this.sortingMode++;
		if (this.sortingMode > SortingMode.ByDownload) {
			this.sortingMode = SortingMode.ByTime;
		}
		this.page = 0;
		this.updatePageDisplay();
		this.updateSortingDisplay();
		this.loadData();
	}

	public void doSwitchCategory() {
		SoundManager.playClickButton();
		// Cycles TheOthers, Purchased, YourWorks, ByAuthor, then back to TheOthers. YourWorks also
		// fetches the new-download count for the reward panel.
		this.category++;
		if (this.category > Category.ByAuthor) {
			this.category = Category.TheOthers;
		}
		if (this.category == Category.YourWorks) {
			this.countNewDownloads();
		}else {
			this.rewardPanel.SetActive(false);
		}
		if (this.category == Category.ByAuthor) {
			this.inputPanel.SetActive(true);
			this.sortingPanel.SetActive(false);
			Transform trans = this.inputPanel.transform.Find("Inputer");
			InputField inputField = trans.GetComponent<InputField>();
			// Entering ByAuthor clears the previous author text, so getInputtedAuthor returns
			// empty until the player types.
			inputField.text = string.Empty;
		}else {
			this.inputPanel.SetActive(false);
			this.sortingPanel.SetActive(true);
		}
		this.page = 0;
		this.totalPage = -1;
		this.updatePageDisplay();
		this.updateCategoryDisplay();
		if (this.category != Category.ByAuthor) {
			this.loadData();
		}else {
			// clear the list contents here and prepare waiting for the authors's input for first time..
			this.dataList = null;
			this.updateDisplay();
		}
	}
	
	/// <summary>
	/// The clicked button is a child of the block, so the parent gives the block's index, purchase
	/// state and current sprite for the zoom view.
	/// </summary>
	public override void doClickBlock() {
		base.doClickBlock();
		this.selectedIdx = -1;
		this.selectedBlock = null;
		GameObject clicked = EventSystem.current.currentSelectedGameObject;
		if (clicked != null) {
			GameObject block = clicked.transform.parent.gameObject;
			this.selectedBlock = block;
			MyCustValue mcv = block.GetComponent<MyCustValue>();
			this.selectedIdx = mcv.num1;
			GameObject purchasedPanel = block.transform.Find("Purchased Panel").gameObject;
			this.bDidPurchased = purchasedPanel.activeInHierarchy;
			Transform rootTrans = block.transform.Find("Picture Panel");
			Transform custImgTrans = rootTrans.transform.Find("Cust Image");
			Sprite custSprite = custImgTrans.GetComponent<Image>().sprite;
			// update the detail page
			this.showZoomInPicture(custSprite);
		}else {
			MyUtils.logWarning("there is no selected game object");
		}
	}

	/// <summary>
	/// Returns the lowercased author text only while the input panel is visible. Other categories
	/// get null, so loadData sends no author.
	/// </summary>
	private string getInputtedAuthor() {
		if (this.inputPanel.activeInHierarchy) {
			Transform trans = this.inputPanel.transform.Find("Inputer");
			InputField inputField = trans.GetComponent<InputField>();
			string text = inputField.text;
			text = text.ToLower();
			return text;
		}
		return null;
	}

	public void doQueryAuthor() {
		SoundManager.playClickButton();
		// Load data
		string author = this.getInputtedAuthor();
		// An empty author is rejected with the error sound and no request.
		if (!System.String.IsNullOrEmpty(author)) {
			this.loadData(author);
		}else {
			SoundManager.playError();
		}
	}

	/// <summary>
	/// Writes the block's current sprite as a PNG under the download directory, in a subfolder per
	/// monster type, then records the purchase key. For example, style 2 with file "a/b.png"
	/// becomes "&lt;type&gt;/2_b.png".
	/// </summary>
	private void saveCustPngFile(GameObject block, JsonData jsonData) {
		if (block != null && jsonData != null) {
			IDictionary<string,JsonData> jobj = jsonData.AsObject;
			string authorUid = jobj["uid"].AsString;
			string filename = jobj["filename"].AsString;
			int monsterType = jobj["monster_type"].AsInt;
			int monsterStyle = jobj["monster_style"].AsInt;

			// generate the files
			string dirPath = GameData.getDownloadCustImageDirPath();
			DirectoryInfo dir = new DirectoryInfo(dirPath);
			// Each directory level is created when missing, so the write below has an existing
			// folder.
			if (dir != null && !dir.Exists) {
				dir.Create();
			}
			dirPath = dirPath + "/" + monsterType;
			dir = new DirectoryInfo(dirPath);
			if (dir != null && !dir.Exists) {
				dir.Create();
			}
			string writeFilename = monsterStyle + "_" + Path.GetFileName(filename);
			string writePath = dirPath + "/" + writeFilename;
			GameObject picPanel = block.transform.Find("Picture Panel").gameObject;
			GameObject custImgObj = picPanel.transform.Find("Cust Image").gameObject;
			Image cimg = custImgObj.GetComponent<Image>();
			Texture2D tex = MyUtils.readTextureFromSprite(cimg.sprite);
			GameObject.Destroy(tex);//destroy for memory leakage prevention
			byte[] buffer = tex.EncodeToPNG();
			MyUtils.writeBinaryFile(writePath, buffer);//Save the actual file
			// save the data key..
			string key = this.getCustImgKey(authorUid, filename);
			GameData.instance.savePurchasedCustImg(key);
		}
	}

	private string getCustImgKey(string authorUid, string filename) {
		// Example: author "abc" and file "x.png" give "[abc]x.png".
		string key = "[" + authorUid + "]" + filename;
		return key;
	}

	private bool isCustImgExisted(string authorUid, string filename) {
		string key = this.getCustImgKey(authorUid, filename);
		return GameData.instance.isPurchasedCustImgExisted(key);
	}

	// Show zoom-in picture
	private void showZoomInPicture(Sprite custSprite) {
		this.bShowingZoomInPic = true;
		this.mask.SetActive(true);
		// The panel grows from scale 0 to 1 over 0.2 s through DOTween, with the mask blocking the
		// list behind it.
		this.zoomInPanel.transform.localScale = Vector2.zero;
		this.zoomInPanel.SetActive(true);
		this.zoomInPanel.transform.DOScale(1, 0.2f);

		if (this.dataList != null && this.selectedIdx >= 0 && this.selectedIdx < this.dataList.Count) {
			JsonData jdata = this.dataList[this.selectedIdx];
			IDictionary<string,JsonData> jobj = jdata.AsObject;
			int monsterType = jobj["monster_type"].AsInt;
			int monsterStyle = jobj["monster_style"].AsInt;
			int downloadNum = jobj["download"].AsInt;

			// Monster image
			Transform rootTrans = this.zoomInPanel.transform.Find("Picture Panel");
			float panelSize = MyUtils.getBoundarySize(rootTrans).x;
			// Any monster image left from an earlier zoom is removed before a new one is drawn.
			Transform monsterImgTrans = rootTrans.transform.Find("MonsterImage");
			if (monsterImgTrans != null) {
				GameObject.Destroy(monsterImgTrans.gameObject);
			}
			// Style 0 has no overlay, so no monster image is drawn for it.
			if (monsterStyle > 0) {
				GameObject monsterImg = Monster.createImageObjByType((Monster.Type)monsterType, monsterStyle,Color.white, panelSize);
				monsterImg.name = "MonsterImage";
				monsterImg.transform.SetParent(rootTrans.transform);
				monsterImg.transform.localPosition = new Vector2(panelSize/2, -panelSize/2);
			}

			// Cust image
			GameObject custObj = rootTrans.transform.Find("Cust Image").gameObject;
			MyUtils.changeSprite(custObj, custSprite);
			MyUtils.setOpacity(custObj, 1);
			custObj.transform.SetAsLastSibling();
		}
	}

	// hide zoom-in picture
	private void hideZoomInPicture() {
		this.bShowingZoomInPic = false;
		// Shrinks from 1 to 0 over 0.2 s, and the mask and panel are deactivated only when the
		// tween completes.
		this.zoomInPanel.transform.localScale = Vector2.one;
		this.zoomInPanel.transform.DOScale(0, 0.2f).OnComplete(()=>{
			this.mask.SetActive(false);
			this.zoomInPanel.SetActive(false);
		});
	}
	
	/// <summary>
	/// Own works, already-purchased entries and the YourWorks and Purchased categories download
	/// without charge after a confirmation. Anything else asks to pay 3 gems, and confirmedPurchase
	/// runs on acceptance.
	/// </summary>
	public void doPurchase() {
		SoundManager.playClickButton();
		if (this.dataList != null && this.selectedIdx >= 0 && this.selectedIdx < this.dataList.Count) {
			JsonData jdata = this.dataList[this.selectedIdx];
			IDictionary<string,JsonData> jobj = jdata.AsObject;
			string authoruid = jobj["uid"].AsString;
			bool bOwn = this.uid.CompareTo(authoruid) == 0;
			if (bOwn || this.bDidPurchased || this.category == Category.YourWorks || this.category == Category.Purchased) {
				// download it
				this.scene.confirm("S_CONFIRM_DOWNLOAD_MONSTER_CUST_IMAGE", ()=>{
					this.saveCustPngFile(this.selectedBlock, jdata);
					SoundManager.play("okay");
					this.scene.alert("S_DOWNLOADED", null);
					this.hideZoomInPicture();
				});
			}else {
				// The price of 3 must match the amount charged in confirmedPurchase.
				int price = 3;
				string text = MyUtils.getString("S_CONFIRM_PURCHASE_MONSTER_CUST_IMAGE", price);
				Sprite spr = MyUtils.getSpriteFromSheet("icon_gem");
				string amount = price.ToString();
				this.scene.confirmCust(text, this.confirmedPurchase, icon:spr, tag:amount, iconSize:50);
			}
		}
	}

	public void doHideZoomIn() {
		SoundManager.playClickButton();
		this.hideZoomInPicture();
		this.selectedIdx = -1;
		this.selectedBlock = null;
	}

	/// <summary>
	/// Charges the gems and only then saves the file, refreshes the player info and redraws the
	/// page so the Purchased label appears. The server is told of the download without a callback.
	/// If decreaseGem returns false, the not-enough-gems alert is shown instead.
	/// </summary>
	private void confirmedPurchase() {
		if (this.selectedIdx >= 0 && this.selectedIdx < this.dataList.Count) {
			JsonData jsonData = this.dataList[this.selectedIdx];
			IDictionary<string,JsonData> jobj = jsonData.AsObject;
			int pkey = jobj["pkey"].AsInt;
			string authorUid = jobj["uid"].AsString;
			string filename = jobj["filename"].AsString;
			int amount = 3;
			if (GameData.instance.decreaseGem(amount)) {
				this.saveCustPngFile(this.selectedBlock, jsonData);
				
				this.scene.showPlayerInfo();
				SoundManager.play("buy");
				this.scene.alert("S_DOWNLOADED", null);
				this.updateDisplay();
				this.selectedIdx = -1;
				this.selectedBlock = null;
				
				// prepare uploading data...
				Singleton<ConnManager>.Instance.downloadCustImageMonster(pkey, this.uid, authorUid, filename, null);
			}else {
				MyUtils.delayProcess(0.1f, ()=>{
					this.scene.alert("S_ALERT_GEM_IS_NOT_ENOUGH", null);
					SoundManager.playError();
				});
			}
			// The zoom panel closes whether or not the purchase went through.
			this.hideZoomInPicture();
		}else {
			this.logWarning("index exceeds monsters list... " + this.selectedIdx);
		}
	}

	/// <summary>
	/// Resets the label to 0 and disables the button before asking the server for the count. The
	/// reply is applied only if the category is still YourWorks, so a late reply after switching
	/// away changes nothing. On failure the panel still appears, showing 0.
	/// </summary>
	private void countNewDownloads() {
		MyUtils.disableButton(this.btnEarnReward, true, "Text");
		MyUtils.changeText(this.lblNewDownloads, "0");
		Singleton<ConnManager>.Instance.countCustImageMonsterNewDownloads(this.uid, (bool result, int respCode, JsonData data) => {
			if (this.category == Category.YourWorks) {
				if (result) {
					int count = data.AsInt;
					MyUtils.changeText(this.lblNewDownloads, count.ToString());
					if (count > 0) {
						MyUtils.enableButton(this.btnEarnReward, true, "Text");
					}
				}
				this.rewardPanel.SetActive(true);
			}
		});
	}

	/// <summary>
	/// Each new download pays 300 money: 4 downloads count down from 4 to 0 over 1 s and then add
	/// 1200. The button stays disabled afterwards.
	/// </summary>
	public void doEarnReward() {
		SoundManager.playClickButton();
		MyUtils.disableButton(this.btnEarnReward, true, "Text");
		Singleton<ConnManager>.Instance.retrieveCustImageMonsterNewDownloads(this.uid, (bool result, int respCode, JsonData data) => {
			if (result) {
				int number = data.AsInt;
				if (number > 0) {
					MyUtils.changeText(this.lblNewDownloads, number.ToString());
					Text text = this.lblNewDownloads.GetComponent<Text>();
					MyCountingText mct = this.lblNewDownloads.GetComponent<MyCountingText>();
					mct.startCounting(number, 0, 1f, ()=>{
						int money = number * 300;
						GameData.instance.increaseMoney(money);
						this.scene.showPlayerInfo();
						MyUtils.changeText(this.lblEarnedMoney, "+"+money);
						MyUtils.setOpacity(this.lblEarnedMoney, 1f);
						this.lblEarnedMoney.SetActive(true);
						Fade.Out(this.lblEarnedMoney, 2f, ()=>{
							this.lblEarnedMoney.SetActive(true);
						});
						SoundManager.play("cash_register");
					}, true);
				}
			}
		});
	}

	/// <summary>
	/// Toggles a block between its custom image and its monster image. When the custom image is
	/// shown again, the monster image comes back only for a style above 0.
	/// </summary>
	public void doSwitchDisplay() {
		GameObject clicked = EventSystem.current.currentSelectedGameObject;
		if (clicked != null) {
			GameObject block = clicked.transform.parent.gameObject;
			GameObject picPanel = block.transform.Find("Picture Panel").gameObject;
			GameObject monsterObj = picPanel.transform.Find("MonsterImage").gameObject;
			GameObject custImgObj = picPanel.transform.Find("Cust Image").gameObject;
			bool bShowMonsterImg = custImgObj.activeInHierarchy;
			if (bShowMonsterImg) {
				custImgObj.SetActive(false);
				monsterObj.SetActive(true);
			}else {
				custImgObj.SetActive(true);
				MyCustValue mcv = block.GetComponent<MyCustValue>();
				int monsterStyle = mcv.num2;
				monsterObj.SetActive(monsterStyle > 0);
			}
			SoundManager.playClickButton();
		}
	}

	/// <summary>
	/// Returns true, meaning Escape was handled here, only while the zoom-in picture is open.
	/// </summary>
	public override bool processEscFunc() {
		base.processEscFunc();
		if (bShowingZoomInPic) {
			this.hideZoomInPicture();
			return true;
		}
		return false;
	}

	/// <summary>
	/// The info button toggles the tutorial panel open or closed.
	/// </summary>
	public void doShowInformation() {
		SoundManager.playClickButton();
		if (this.tutorialPanel.activeInHierarchy) {
			this.hideTutorialPanel();
		}else {
			this.showTutorialPanel(0f);
		}
	}
	
	
}
