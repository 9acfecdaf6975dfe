/*
 * Lists the tavern's monsters as blocks, lets the player pay gems to reroll the list or to invite
 * one monster as a customer, and shows a countdown to the next refresh. show and each paid refresh
 * call updateDisplay, which clears the panel and starts one coroutine per monster. A positive
 * interval staggers these coroutines and grays out both refresh buttons until the block with the
 * last index calls didFinishUpdateBlocks. Clicking a block stores its child position in
 * selectedIdx, and the invite confirm and cancel callbacks later read it to pick the monster from
 * GameData's tavern list, so that list and the panel's children must stay in the same order. Gems
 * are checked and deducted through GameData only after the player accepts the confirm dialog.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class TavernDialog : MyDialog
{
	public GameObject remainTimePanel;
	public GameObject lblRefreshTimeValue;
	public GameObject btnRefresh;
	public GameObject btnRefreshSuper;

	private List<GameObject> blocks = new List<GameObject>();
	private Color blockColor;		// default block color
	/// <summary>
	/// Gradient colors (color1, color2) for stronger monsters; the super pair below replaces them
	/// when isSuper is true.
	/// </summary>
	private Color strongerBlockColor = new Color32(255, 80, 80, 255);
	private Color strongerBlockColor2 = new Color32(255, 150, 150, 255);
	private Color superBlockColor = new Color32(129, 187, 255, 255);
	private Color superBlockColor2 = new Color32(71, 255, 149, 255);

	/// <summary>
	/// Monster count from the last non-empty list; _createMonsterBlock compares its index with
	/// total - 1 to know it built the final block.
	/// </summary>
	private int total;
	private bool bUpdatingBlocks = false;
	private IEnumerator blinkRoutine;
	/// <summary>
	/// Accumulates frame time so Update can run tick about once per second.
	/// </summary>
	private float elapsedTime;
	/// <summary>
	/// Position of the clicked block among displayPanel's children, or -1 when nothing is selected;
	/// it is cleared after an invite, a cancel or a failed gem check.
	/// </summary>
	int selectedIdx = -1;

	#region Unity
	/// <summary>
	/// Hides the template so only clones appear, and records its Image color before any block is
	/// tinted. The refresh buttons and countdown are hidden when GameManager's platform check
	/// returns true.
	/// </summary>
	protected override void Awake() {
		base.Awake();
		templateBlock.SetActive(false);
		blockColor = templateBlock.GetComponent<Image>().color;
		bool bShow = !GameManager.isPlatformSteam();
		btnRefresh.SetActive(bShow);
		btnRefreshSuper.SetActive(bShow);
		remainTimePanel.SetActive(bShow);
	}
	protected override void Start() {
		base.Start();

		string strTitle = MyUtils.getString("S_TAVERN_DLG_TITLE");
		MyUtils.changeText(lblTitle, strTitle);
	}
	protected override void Update() {
		base.Update();

		// Resetting to zero instead of subtracting drops the overshoot, so ticks land slightly
		// more than one second apart; each tick only redraws the countdown.
		elapsedTime += Time.deltaTime;
		if (elapsedTime > 1.0f) {
			elapsedTime = 0.0f;
			tick();
		}
	}
	#endregion

	#region tick
	private void tick() {
		updateRefreshTime();
	}
	#endregion

	#region show / hide
	public override bool show(MyDialog.AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true) {
		bool bShow = base.show(mode, bPlaySoundEffect);
		if (bShow) {
			// A true result means the list was regenerated, so blocks appear with sounds 0.5 s
			// apart; otherwise they appear quietly 0.1 s apart.
			bool bNeedUpdateDisplay = GameData.instance.checkLastRefreshTavernTime();
			if (bNeedUpdateDisplay) {
				updateDisplay(true, 0.5f);
			} else {
				updateDisplay(false, 0.1f);
			}
			updateRefreshTime();
		}
		return bShow;
	}
	#endregion

	private void updateRefreshTime() {
		int elapsedSeconds = GameData.instance.getElapsedSecondsFromLastRefreshTavernTime();
		// Countdown is 14400 seconds minus the time since the last refresh; e.g. 400 s elapsed
		// leaves 14000 s, which getTimeStringShort formats.
		int remainSeconds = 14400 - elapsedSeconds;
		string text = MyUtils.getTimeStringShort(remainSeconds);
		MyUtils.changeText(lblRefreshTimeValue, text);
	}

	/// <summary>
	/// Rebuilds the blocks from GameData.getTavernMonsters; with four monsters and interval 0.5
	/// they appear after 0, 0.5, 1.0 and 1.5 s. bProcessEffect turns on sounds. Any running blink
	/// coroutine is stopped before the new blocks are built.
	/// </summary>
	public void updateDisplay(bool bProcessEffect = false, float interval = 0.0f) {
		MyUtils.removeAllChildren(displayPanel);

		if (blinkRoutine != null) {
			StopCoroutine(blinkRoutine);
			blinkRoutine = null;
		}

		var list = GameData.instance.getTavernMonsters();
		if (list != null && list.Count > 0) {
			total = list.Count;
			int index = 0;
			foreach (Monster m in list) {
				float delay = index * interval;
				createMonsterBlock(m, delay, index, bProcessEffect);
				index++;
			}
			// The buttons stay disabled until the block with index total - 1 finishes; with
			// interval 0 they are not disabled, but the last block still calls the re-enable path.
			if (interval > 0.0f) {
				bUpdatingBlocks = true;
				disableRefreshButton(btnRefresh);
				disableRefreshButton(btnRefreshSuper);
			}
		} else {
			// Null or empty list: a no-data label is centered at half the parent's width and
			// height; total keeps its old value and no block coroutine starts.
			Vector2 boundary = displayPanel.transform.parent.getBoundarySize();
			string strText = MyUtils.getString("S_NO_DATA");
			GameObject txtObj = MyUtils.createTextGameObject(strText, MyColor.textColor, 32, TextAnchor.MiddleCenter);
			txtObj.setSize(new Vector2(400.0f, 50.0f));
			txtObj.transform.SetParent(displayPanel.transform);
			txtObj.transform.localPosition = new Vector2(boundary.x / 2.0f, -boundary.y / 2.0f);
		}
	}

	private void didFinishUpdateBlocks() {
		bUpdatingBlocks = false;
		enableRefreshButton(btnRefresh);
		enableRefreshButton(btnRefreshSuper);
	}

	/// <summary>
	/// Disables the button and grays each direct child; enableRefreshButton undoes this by
	/// resetting the children's materials.
	/// </summary>
	private void disableRefreshButton(GameObject btn) {
		MyUtils.disableButton(btn);
		foreach (Transform child in btn.transform) {
			child.grayscale();
		}
	}

	private void enableRefreshButton(GameObject btn) {
		MyUtils.enableButton(btn);
		foreach (Transform child in btn.transform) {
			child.gameObject.resetMaterial();
		}
	}

	public void createMonsterBlock(Monster m, float delay, int index, bool bProcessEffect = false) {
		StartCoroutine(_createMonsterBlock(m, delay, index, bProcessEffect));
	}

	/// <summary>
	/// Waits delay seconds, then clones the template under displayPanel and fills it from the
	/// monster. Blocks stack downward by block height plus 5 px, so with 100 px blocks, index 2
	/// sits at y = -210.
	/// </summary>
	private IEnumerator _createMonsterBlock(Monster m, float delay, int index, bool bProcessEffect = false) {
		yield return new WaitForSeconds(delay);

		float scrollH = displayPanel.getBoundarySize().y;
		Vector2 blockSize = templateBlock.getBoundarySize();
		float padding = 5.0f;
		Vector2 pos = Vector2.zero;
		GameObject block = Instantiate(templateBlock) as GameObject;

		block.transform.SetParent(displayPanel.transform);
		float x = 0;
		float y = (float)index * -(blockSize.y + padding);

		block.transform.SetParent(displayPanel.transform);
		block.transform.localScale = new Vector2(1.0f, 1.0f);
		block.transform.localPosition = new Vector2(x, y);

		RectTransform rt = block.GetComponent<RectTransform>();
		// Zeroing the horizontal offsets makes the block span its anchors' full width while
		// keeping the template's vertical offsets.
		rt.offsetMin = new Vector2(0, rt.offsetMin.y);
		rt.offsetMax = new Vector2(0, rt.offsetMax.y);
		block.SetActive(true);

		float offsetY = 2.0f;

		// picture panel
		GameObject picPanel = block.transform.Find("Picture Panel").gameObject;
		float picSize = picPanel.getBoundarySize().x;
		GameObject imgObj = m.createImageObj(picSize, "Monster Image", false);
		imgObj.transform.SetParent(picPanel.transform);
		// Centers the image in the square picture panel, raised by offsetY.
		imgObj.transform.localPosition = new Vector2(picSize / 2.0f, -(picSize / 2.0f) + offsetY);

		// stronger or super icon panel
		GameObject iconStronger = picPanel.transform.Find("Stronger Icon").gameObject;
		// Stronger monsters get an icon and a two-color Gradient. isSuper is checked inside this
		// branch, so a super monster also passes as stronger and additionally gets a shine effect.
		// The sound plays only when effects are requested.
		if (m.isStronger()) {
			if (bProcessEffect) {
				string soundName = m.isSuper() ? "super_monster" : "stronger_monster";
				SoundManager.play(soundName);
			}
			iconStronger.SetActive(true);
			Sprite sprite = (m.isSuper()) ? Monster.getSuperIconSprite() : Monster.getStrongerIconSprite();
			MyUtils.changeSprite(iconStronger, sprite);

			Gradient gd = block.GetComponent<Gradient>();
			if (m.isSuper()) {
				gd.color1 = superBlockColor;
				gd.color2 = superBlockColor2;
				block.shineObject(0.1f, 1.0f);
				gd.enabled = true;
			} else {
				gd.color1 = strongerBlockColor;
				gd.color2 = strongerBlockColor2;
				gd.enabled = true;
			}
		} else {
			iconStronger.SetActive(false);
		}

		// level
		GameObject lblLevel = block.transform.Find("Level").gameObject;
		string text = MyUtils.getString("S_LEVEL") + " " + m.level.ToString();
		MyUtils.changeText(lblLevel, text);

		// skill panel
		var skPanel = block.transform.Find("Skill Panel");
		GameObject lblSkillName = skPanel.Find("Skill Name").gameObject;
		text = (m.skill != null) ? m.skill.getName() : MyUtils.getString("S_NONE");
		MyUtils.changeText(lblSkillName, text);

		GameObject svDesc = skPanel.Find("Skill Desc Scroll View").gameObject;
		GameObject content = svDesc.transform.Find("Viewport").Find("Content").gameObject;
		text = (m.skill != null) ? m.skill.getDesc() : string.Empty;
		MyUtils.changeText(content, text);
		// The content height is set to the measured text height so the scroll view can auto-scroll
		// descriptions longer than its viewport.
		float descH = content.getActualHeight();
		RectTransform cprt = content.GetComponent<RectTransform>();
		cprt.sizeDelta = new Vector2(cprt.sizeDelta.x, descH);
		cprt.SetLeftTopPosition(new Vector2(0, -3.0f));

		MyScrollRect msr = svDesc.GetComponent<MyScrollRect>();
		if (msr != null) {
			msr.startAutoScrolling(1.0f, 2.0f);
		}

		// growth panel
		GameObject growlPanel = block.transform.Find("GrowlPanel").gameObject;
		// Labels come first so each value panel can be placed to the right of its label's measured
		// width; the stars are then filled into those panels.
		initAttrFieldAndValue(growlPanel, "Con Field", "S_CON", "Con Stars Panel");
		initAttrFieldAndValue(growlPanel, "Str Field", "S_STR", "Str Stars Panel");
		initAttrFieldAndValue(growlPanel, "Dex Field", "S_DEX", "Dex Stars Panel");
		initAttrFieldAndValue(growlPanel, "Int Field", "S_INT", "Int Stars Panel");

		initAttrStars(growlPanel, "Con Stars Panel", m.growCon);
		initAttrStars(growlPanel, "Str Stars Panel", m.growStr);
		initAttrStars(growlPanel, "Dex Stars Panel", m.growDex);
		initAttrStars(growlPanel, "Int Stars Panel", m.growInte);

		if (bProcessEffect) {
			SoundManager.play("generate_tavern_monster");
		}

		// The last index ends the refresh lock; with a positive interval, this block is also the
		// last one to appear.
		if (index == total - 1) {
			didFinishUpdateBlocks();
		}

		// 맨 위로 옮김
		displayPanel.transform.localPosition = new Vector2(0, 0);
	}

	/// <summary>
	/// Alternates the block between the super color and the default color every 0.1 s until
	/// stopped; updateDisplay stops the routine held in blinkRoutine.
	/// </summary>
	public IEnumerator processBlinkBlock(GameObject block) {
		while (true) {
			block.setColor(superBlockColor);
			yield return new WaitForSeconds(0.1f);
			block.setColor(blockColor);
			yield return new WaitForSeconds(0.1f);
		}
	}

	/// <summary>
	/// Sets the label to the localized name plus a colon, then moves the value panel to the label's
	/// x + measured width + 5 and the label's y + 3. A label at (10, 0) that is 40 px wide puts the
	/// panel at (55, 3). For Asian languages, the label's scale is reset to 1 before it is
	/// measured.
	/// </summary>
	private void initAttrFieldAndValue(GameObject container, string fieldObjName, string fieldTextName, string valueObjName) {
		float spacing = 5.0f;
		float fontOffsetY = 3.0f;

		GameObject fieldObj = container.transform.Find(fieldObjName).gameObject;
		fieldObj.changeText(MyUtils.getString(fieldTextName) + ":");

		if (GameManager.isAsiaLanguage()) {
			fieldObj.transform.localScale = new Vector2(1.0f, 1.0f);
		}

		float fieldWidth = fieldObj.getActualWidth();
		Vector3 pos = fieldObj.transform.localPosition;
		pos.x += fieldWidth + spacing;
		pos.y += fontOffsetY;

		GameObject valueObj = container.transform.Find(valueObjName).gameObject;
		valueObj.transform.localPosition = pos;
	}

	private void initAttrStars(GameObject container, string panelObjName, float number) {
		float width = 20.0f;
		Transform panel = container.transform.Find(panelObjName);
		panel.removeAllChildren();

		// Any fractional part adds one half star. Both 2.5 and 2.1 give two full stars and a half,
		// 3.0 gives three full stars, and 0 or negative values give none.
		int starNum = (int)number;
		bool bHalf = false;
		float standard = number - (float)starNum;
		if (standard > 0) {
			starNum += 1;
			bHalf = true;
		}

		for (int i=0; i<starNum; i++) {
			string starName = "icon_star";
			if (i == starNum-1 && bHalf) {
				starName = "icon_star_half";
			}
			GameObject starObj = MyUtils.createImageGameObject(starName);
			starObj.name = "star icon";
			starObj.transform.SetParent(panel.transform);
			starObj.transform.localScale = new Vector2(1, 1);

			RectTransform rt = starObj.GetComponent<RectTransform>();
			// pivot을 변경하여 배치 시킴.
			rt.pivot = new Vector2(0.0f, 1.0f);
			rt.sizeDelta = new Vector2(width, width);

			// anchor를 왼쪽 상단으로 잡았기 때문
			rt.anchorMin = new Vector2(0.0f, 1.0f);
			rt.anchorMax = new Vector2(0.0f, 1.0f);
			// Stars are 20 px wide and 1 px apart, so x runs 0, 21, 42 from the top-left anchor.
			rt.localPosition = new Vector2((float)i * (width + 1.0f), 0.0f);
		}
	}

	/// <summary>
	/// Returns the block's position among displayPanel's direct children, or -1 if it is not one;
	/// callers use this position as the index into the tavern list.
	/// </summary>
	private int findBlockIndex(GameObject block) {
		int index = 0;
		foreach (Transform child in displayPanel.transform) {
			if (block == child.gameObject) {
				return index;
			}
			index++;
		}
		return -1;
	}

	/// <summary>
	/// Returns the child at that position, or null if the index is past the end.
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

	/// <summary>
	/// Confirms with a price of 1 gem; confirmedRefreshOk repeats that price, so the two values
	/// must change together, as must the 5-gem pair for the super refresh.
	/// </summary>
	public void doRefresh() {
		int reqGems = 1;
		string strText = MyUtils.getString("S_CONFIRM_REFRESH_TAVERN_MONSTERS", reqGems);
		Sprite sprite = MyUtils.getSpriteFromSheet("icon_gem");
		string strPrice = reqGems.ToString();
		scene.confirmCust(strText, confirmedRefreshOk, null, sprite, strPrice);
	}

	public void doRefreshSuper() {
		int reqGems = 5;
		string strText = MyUtils.getString("S_CONFIRM_REFRESH_TAVERN_MONSTERS_SUPER", reqGems);
		Sprite sprite = MyUtils.getSpriteFromSheet("icon_gem");
		string strPrice = reqGems.ToString();
		scene.confirmCust(strText, confirmedRefreshSuperOk, null, sprite, strPrice);
	}

	private void confirmedRefreshOk() {
		int reqGems = 1;
		processRefreshRoutine(reqGems);
	}

	private void confirmedRefreshSuperOk() {
		int reqGems = 5;
		processRefreshRoutine(reqGems);
	}

	/// <summary>
	/// Runs only with enough gems: it deducts them, refreshes the player info, regenerates the
	/// monsters with reqGems as the argument, redraws with effects and restarts the countdown.
	/// Otherwise the alert is deferred by 0.1 s through delayProcess.
	/// </summary>
	private void processRefreshRoutine(int reqGems) {
		int totalGem = GameData.instance.getGem();
		if (totalGem >= reqGems) {
			GameData.instance.decreaseGem(reqGems);
			scene.showPlayerInfo(true);

			GameData.instance.generateTavernMonsters(reqGems);
			updateDisplay(true, 0.5f);

			GameData.instance.resetRefreshTavernTime();
			updateRefreshTime();

		} else {
			MyUtils.delayProcess(0.1f, ()=>{
				string strText = MyUtils.getString("S_ALERT_GEM_IS_NOT_ENOUGH", reqGems);
				scene.alert(strText);
				SoundManager.playError();
			});
		}
	}

	// override
	public override void doClickBlock() {
		// Restores the previous selection's opacity before overwriting selectedIdx, then dims the
		// clicked block and asks the player to confirm the price from getRelevantGems. A click on
		// anything that is not a direct child of displayPanel gives -1, so nothing is dimmed and
		// no confirm appears.
		base.doClickBlock();
		restoreSelectedBlockColor();
		selectedIdx = -1;
		GameObject selGui = MyUtils.getSelectedGUI();
		if (selGui != null) {
			selectedIdx = findBlockIndex(selGui);
			highlightSelectedBlockColor();
			// confirm을 호출한다.
			List<Monster> list = GameData.instance.getTavernMonsters();
			if (selectedIdx >= 0 && selectedIdx < list.Count) {
				Monster m = list[selectedIdx];
				int reqGems = m.getRelevantGems();
				string strText = MyUtils.getString("S_CONFIRM_INVITE_MONSTER", reqGems);
				Sprite sprite = MyUtils.getSpriteFromSheet("icon_gem");
				string strPrice = reqGems.ToString();
				scene.confirmCust(strText, confirmedInviteOk, cancelInvite, sprite, strPrice);
			}
		} else {
			MyUtils.logWarning("there is no selected game object");
		}
	}

	/// <summary>
	/// Rereads the list and the price when the player confirms. Gems are deducted only after
	/// addCustomer succeeds; a failed add alerts about the customer limit and leaves the tavern
	/// list unchanged.
	/// </summary>
	private void confirmedInviteOk() {
		var list = GameData.instance.getTavernMonsters();
		if (selectedIdx >= 0 && selectedIdx < list.Count) {
			Monster m = list[selectedIdx];

			int totalGem = GameData.instance.getGem();
			int reqGems = m.getRelevantGems();
			if (totalGem >= reqGems) {
				m.bNew = true;
				bool bOK = GameData.instance.addCustomer(m);
				if (bOK) {
					SoundManager.play("welcome");
					GameData.instance.decreaseGem(reqGems);
					scene.showPlayerInfo(true);

					// customer panel에 새 손님을 추가해준다.
					if(MarketScene.instance != null) {
						MarketScene.instance.showInvitedCustomer(m);
					}

					// Hides the dialog, then removes the monster at selectedIdx and rebuilds the
					// blocks, all before selectedIdx is reset below.
					hide(AnimationMode.Unknown, true);

					if (scene != null && scene.bTutorialEnabled == true) {
						scene.showTutorial(55);
					}

					// 여관에서 제거해준다.
					GameData.instance.removeTavernMonsterAt(selectedIdx);

					// 갱신
					updateDisplay(false, 0.1f);

					GameData.instance.increaseTotalInvitedTavernMonsters();

				} else {
					logWarning("can't add customer...");
					SoundManager.playError();
					scene.alert("S_ALERT_CUSTOMERS_REACH_THE_MAXIMUM");
				}

				selectedIdx = -1;

			} else {
				// selectedIdx is reset inside the delayed callback, after the dimmed block's
				// opacity is restored.
				MyUtils.delayProcess(0.1f, ()=> {
					string strText = MyUtils.getString("S_ALERT_GEM_IS_NOT_ENOUGH", reqGems);
					scene.alert(strText);
					SoundManager.playError();
					restoreSelectedBlockColor();
					selectedIdx = -1;
				});
			}
		} else {
			logWarning("index exceeds monsters list... " + selectedIdx);
		}
	}

	private void cancelInvite() {
		restoreSelectedBlockColor();
		selectedIdx = -1;
	}

	/// <summary>
	/// Sets the selected block back to full opacity, while highlightSelectedBlockColor dims it to
	/// 0.8; both do nothing while selectedIdx is -1.
	/// </summary>
	private void restoreSelectedBlockColor() {
		if (selectedIdx >= 0) {
			GameObject block = getBlockByIndex(selectedIdx);
			block.setOpacity(1.0f);
		}
	}
	private void highlightSelectedBlockColor() {
		if (selectedIdx >= 0) {
			GameObject block = getBlockByIndex(selectedIdx);
			block.setOpacity(0.8f);
		}
	}
}
