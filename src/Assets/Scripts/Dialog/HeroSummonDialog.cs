/*
 * Lets the player pick one of six hero types from a grid and create a hero challenge at an
 * adjustable level. Start fills the grid through updateDisplay, which launches one delayed
 * coroutine per hero so the blocks appear one after another, and each block stores its index and
 * hero type in MyCustValue. Clicking a block reads that type back in doClickBlock and opens the
 * control panel with the hero's name, attribute bars, skill, rewards and level. The level feeds
 * both the reward and level displays, moves in steps of 10 within 30 to 300, and is saved to
 * UserPref on each change. Submitting asks for confirmation, then proceedCreation sends the
 * request and closes the dialog whatever the outcome.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using LitJson;

public class HeroSummonDialog : MyDialog 
{
	// Data
	const int NUMBER_PER_ROW = 2;
	/// <summary>
	/// Step used by doDecrLevel and doIncrLevel; with the 30 to 300 clamp there are 28 reachable
	/// levels when starting from a multiple of 10.
	/// </summary>
	const int LEVEL_ADJUSTMENT_VALUE = 10;
	/// <summary>
	/// Overwritten in Awake by the saved value, so 30 only matters until Awake runs.
	/// </summary>
	int level = 30;
	public GameObject controlPanel;
	GameObject selectedBlock;
	Monster.Type selectedHeroType;
	/// <summary>
	/// Number of blocks in the current build; _createBlock compares its index against this to
	/// detect the last block.
	/// </summary>
	int total;
	/// <summary>
	/// True from the start of updateDisplay until the coroutine for the last block has run.
	/// </summary>
	bool bUpdating;

	public HeroSummonDialog()
	{
	}

	protected override void Awake()
	{
		base.Awake ();

		// The template is only cloned, never shown itself; each clone is activated in
		// _createBlock.
		templateBlock.SetActive (false);

		controlPanel.SetActive (false);

		mask.SetActive (false);

		// Load saved level.
		level = UserPref.getChallengeHeroLevel ();
	}
	
	protected override void Start () 
	{
		base.Start ();

		// Clear all children inside the scroll panel.
		MyUtils.removeAllChildren (displayPanel);

		updateDisplay ();
	}

	protected override void initText()
	{
		// Initialize text can override by derived class.
		base.initText();

		// Title.
		string title = MyUtils.getString ("S_HERO_SUMMON_DLG_TITLE");
		MyUtils.changeText(lblTitle, title);
	}

	public override bool show(MyDialog.AnimationMode mode = MyDialog.AnimationMode.Slide, bool bPlaySoundEffect = true)
	{
		// Selection is reset only when the base dialog actually opened, so a refused show leaves
		// the previous selection untouched.
		if (base.show (mode, bPlaySoundEffect)) {

			selectedBlock = null;
			selectedHeroType = Monster.Type.Unknown;

			return true;
		}

		return false;
	}

	public void updateDisplay(float interval = 0.05f)
	{
		bUpdating = true;

		MyUtils.removeAllChildren (displayPanel);

		// Six hero types starting at Monster.Type.Assassin; this relies on those enum values being
		// consecutive.
		total = 6;

		for (int i = 0; i < total; i++) {
			// With the default 0.05 interval the blocks appear at 0, 0.05, ... 0.25 seconds.
			float delay = i * interval;
			Monster.Type heroType = Monster.Type.Assassin + i;
			this.createBlock (heroType, delay, i);
		}

		// Adjust size of list panel if need.
		float padding = 10;
		float blockHeight = templateBlock.GetHeight();
		// Integer division counts full rows only: with 6 blocks this gives 3 * (blockHeight + 10)
		// - 10, and the trailing padding is removed. An odd total would leave its last row out of
		// the height.
		float displayHeight = (total/NUMBER_PER_ROW) * (blockHeight + padding) - padding;
		RectTransform displayRect = displayPanel.GetComponent<RectTransform>();
		displayRect.sizeDelta = new Vector2(displayRect.sizeDelta.x, displayHeight);

		// Set the display panel to top.
		displayPanel.transform.localPosition = new Vector2 (0, 0);
	}

	void didFinishUpdateBlocks()
	{
		bUpdating = false;
	}

	public void createBlock(Monster.Type heroType, float delay, int index)
	{
		StartCoroutine(_createBlock(heroType, delay, index));
	}

	IEnumerator _createBlock(Monster.Type heroType, float delay, int index)
	{
		// Each block waits its own delay, so the grid fills in index order rather than all in one
		// frame.
		yield return new WaitForSeconds(delay);

		float padding = 10;
		Vector2 blockSize = templateBlock.GetSize();
		float x, y;
		// Two columns laid out left to right, then downward; index 3, for example, lands at x =
		// blockWidth + 10 and y = -(blockHeight + 10).
		x = (index % NUMBER_PER_ROW) * (blockSize.x + padding);
		y = - (index / NUMBER_PER_ROW) * (blockSize.y + padding);

		GameObject block = GameObject.Instantiate(templateBlock) as GameObject;
		block.name = "Hero " + (index+1);
		block.transform.SetParent(displayPanel.transform);
		block.transform.localScale = new Vector2 (1, 1);
		block.transform.localPosition = new Vector2 (x, y);
		block.SetActive (true);

		MyCustValue custVal = block.GetComponent<MyCustValue> ();
		// num2 is the value doClickBlock casts back to Monster.Type; num1 keeps the grid position.
		custVal.num1 = index;
		custVal.num2 = (int)heroType;

		Transform innerPanel = block.transform.Find("Inner Panel");
		Transform imgPanel = innerPanel.transform.Find("Image Panel");
		Transform imgObj = imgPanel.transform.Find("Image");

		Sprite sprite = Monster.getSpriteByType(heroType, "walk_1");
		MyUtils.changeSprite(imgObj, sprite);

		// Did finish this frame
		if (index == total - 1) {
			didFinishUpdateBlocks();
		}
	}

	void updateFinishedPanel(GameObject block, Challenge c)
	{
		GameObject finishedPanel = block.transform.Find("Finished Panel").gameObject;

		GameObject claimButton = finishedPanel.transform.Find("Claim Button").gameObject;
		GameObject doneText = finishedPanel.transform.Find("Done Text").gameObject;

		// The claim button appears only for a finished challenge whose reward has not been
		// claimed; the done text takes its place once claimed.
		bool bClaimed = GameData.instance.hasCliamedChallengeReward(c.pkey);
		if (c.isFinished ()) {
			claimButton.SetActive (!bClaimed);
			doneText.SetActive (bClaimed);

			MyUtils.changeText(doneText, MyUtils.getString("S_FINISHED"));
			MyUtils.setColor(doneText, new Color32(92, 223, 234, 255));
		} else {
			// In the unfinished branch the done text's active state is left as it was; only its
			// text and colour change.
			claimButton.SetActive(false);

			MyUtils.changeText(doneText, MyUtils.getString("S_UNFINISHED"));
			MyUtils.setColor(doneText, new Color32(223, 79, 79, 255));
		}
	}

	void setupImageAnimation(GameObject imgObj, string mainFilename, string spriteSheetName)
	{
		MyImageAnimation imgAnim = imgObj.GetComponent<MyImageAnimation>();
		if (imgAnim != null && mainFilename != null && spriteSheetName != null) {

			string filename = null;
			Sprite sprite = null;

			// Clears the old frames first so the chosen action's frames are not appended to the
			// previous set.
			imgAnim.clearSpriteList();

			imgAnim.mainFilename = mainFilename;
			imgAnim.spriteSheetName = spriteSheetName;

			int action = MyUtils.randomInt(6);

			// Of the six possible values, three pick the three idle frames, two pick the two walk
			// frames, and one repeats the single take frame three times.
			switch (action) {
			case 0:
			case 3:
			case 4:
				filename = mainFilename + "-idle_1";
				sprite = MyUtils.getSpriteFromSheet(filename, spriteSheetName);
				imgAnim.addSprite(sprite);

				filename = mainFilename + "-idle_2";
				sprite = MyUtils.getSpriteFromSheet(filename, spriteSheetName);
				imgAnim.addSprite(sprite);

				filename = mainFilename + "-idle_3";
				sprite = MyUtils.getSpriteFromSheet(filename, spriteSheetName);
				imgAnim.addSprite(sprite);
				break;
			case 1:
				for (int i = 0; i < 3; i++) {
					filename = mainFilename + "-take";
					sprite = MyUtils.getSpriteFromSheet(filename, spriteSheetName);
					imgAnim.addSprite(sprite);
				}
				break;
			case 2:
			case 5:
				filename = mainFilename + "-walk_1";
				sprite = MyUtils.getSpriteFromSheet(filename, spriteSheetName);
				imgAnim.addSprite(sprite);

				filename = mainFilename + "-walk_2";
				sprite = MyUtils.getSpriteFromSheet(filename, spriteSheetName);
				imgAnim.addSprite(sprite);
				break;
			}

			// Assign callback function.
			if (imgAnim.onFinishCB == null) {
				imgAnim.onFinishCB = this.setupImageAnimation;
			}
		} else {
			this.logWarning("parameters are worng! imgAnim: " + imgAnim + ", mainFilename: " + mainFilename + ", spriteSheetName: " + spriteSheetName);
		}
	}

	void _updateRemainTime(Challenge c, GameObject block)
	{
		if (block != null) {
			Transform remainTimePanel = block.transform.Find("Remain Time Panel");
			Transform clockIcon = remainTimePanel.transform.Find("Clock Icon");
			Transform remainTimeValue = remainTimePanel.transform.Find("Remain Time Value");

			// While the challenge is running the short remaining time is shown; once it has ended,
			// the clock and value are hidden instead of showing zero.
			if (!c.isEnd ()) {
				String timeVal = MyUtils.getTimeStringShort (c.remainTime);
				MyUtils.changeText (remainTimeValue, timeVal);
			} else {
				clockIcon.gameObject.SetActive(false);
				remainTimeValue.gameObject.SetActive(false);
			}
		}
	}

	public override void doClickBlock()
	{
		base.doClickBlock ();

		// Depends on the clicked block being the EventSystem's current selection; the hero type
		// then comes from its MyCustValue.num2.
		GameObject selectedGO = EventSystem.current.currentSelectedGameObject;
		if (selectedGO != null) {
			selectedBlock = selectedGO;
			MyCustValue custVal = selectedGO.GetComponent<MyCustValue> ();
			if (custVal != null) {
				selectedHeroType = (Monster.Type)(custVal.num2);
				this.showControlPanel();
			} else {
				MyUtils.logWarning ("there is no text component");
			}
		} else {
			MyUtils.logWarning("there is no selected game object");
		}
	}

	void showControlPanel()
	{
		Monster.Type heroType = this.selectedHeroType;

		// The mask is turned on before the panel is filled, so the grid behind cannot be clicked
		// while the panel is open.
		mask.SetActive (true);

		// Info
		Transform infoPanel = controlPanel.transform.Find ("Info Panel");
		Transform nameTrans = infoPanel.transform.Find("Name");
		Transform classTrans = infoPanel.transform.Find ("Class");

		string name = Monster.getDefaultName(heroType);
		string className = Monster.getClassName(heroType);

		MyUtils.changeText (nameTrans, name);
		MyUtils.changeText (classTrans, MyUtils.getString("S_CLASS") + ": " + className);

		// Attribute
		Transform attrPanel = controlPanel.transform.Find ("Attr Panel");
		Transform fieldPanel = attrPanel.transform.Find("Field Panel");
		MyUtils.changeText(fieldPanel.transform.Find("CON"), MyUtils.getString ("S_CON"));
		MyUtils.changeText(fieldPanel.transform.Find("STR"), MyUtils.getString ("S_STR"));
		MyUtils.changeText(fieldPanel.transform.Find("DEX"), MyUtils.getString ("S_DEX"));
		MyUtils.changeText(fieldPanel.transform.Find("INT"), MyUtils.getString ("S_INT"));

		// Attribute values are scaled against 10, so a bar reaches full panel width at 10: con 7
		// in a 200-wide bar panel gives a 140-wide bar. Values above 10 draw wider than the panel.
		float barVal = 10;
		Transform barPanel = attrPanel.transform.Find ("Bar Panel");
		float barMaxWidth = barPanel.GetWidth ();
		Dictionary<string, float> eliteAttr = Monster.getPrototypeAttr (heroType);
		// The keys con, str, dex and inte must exist in the prototype dictionary, or the indexer
		// throws.
		float barWidthPercentage = eliteAttr["con"] / barVal;
		Transform barCON = barPanel.transform.Find ("CON");
		barCON.SetWidth (barMaxWidth * barWidthPercentage);

		barWidthPercentage = eliteAttr["str"] / barVal;
		barCON = barPanel.transform.Find ("STR");
		barCON.SetWidth (barMaxWidth * barWidthPercentage);

		barWidthPercentage = eliteAttr["dex"] / barVal;
		barCON = barPanel.transform.Find ("DEX");
		barCON.SetWidth (barMaxWidth * barWidthPercentage);

		barWidthPercentage = eliteAttr["inte"] / barVal;
		barCON = barPanel.transform.Find ("INT");
		barCON.SetWidth (barMaxWidth * barWidthPercentage);

		// Skill
		Transform skillPanel = controlPanel.transform.Find ("Skill Panel");
		Transform skillField = skillPanel.transform.Find ("Field");
		Transform skillName = skillPanel.transform.Find ("Name");
		Transform skillDesc = skillPanel.transform.Find ("Desc");

		Skill.Type skillType = Monster.getHeroSkillType(this.selectedHeroType);
		Skill skill = Skill.getInstance(skillType);

		MyUtils.changeText (skillField, MyUtils.getString("S_SKILL_SPECIAL"));
		MyUtils.changeText (skillName, skill.getName ());
		MyUtils.changeText (skillDesc, skill.getDesc ());

		// Reward
		updateRewardDisplay();

		// Level
		updateLevelDisplay();

		// Activated last, after every field has been filled, so the panel does not show stale
		// values while they change.
		controlPanel.SetActive (true);
	}

	void hideControlPanel()
	{
		controlPanel.SetActive (false);
		mask.SetActive (false);
	}

	void updateLevelDisplay()
	{
		// Level
		Transform levelPanel = controlPanel.transform.Find ("Level Panel");
		Transform levelText = levelPanel.transform.Find ("Text");
		MyUtils.changeText (levelText, MyUtils.getString("S_LEVEL") + " " + level);
	}

	void updateRewardDisplay()
	{
		// Update reward
		int extraGem = Challenge.getRewardExtraGem (level);
		int gem = Challenge.getRewardGem (level);
		int money = Challenge.getRewardMoney (level);
		int material = Challenge.getRewardMaterial (level);

		updateRewardBlockValue ("Extra Gem Block", extraGem);
		updateRewardBlockValue ("Gem Block", gem);
		updateRewardBlockValue ("Money Block", money);
		updateRewardBlockValue ("Material Block", material);
	}

	void updateRewardBlockValue(string blockName, int value)
	{
		Transform rewardPanel = controlPanel.transform.Find ("Reward Panel");
		Transform field = rewardPanel.transform.Find ("Field");
		// The shared "Field" label is rewritten on each of the four calls per reward update; only
		// the named block's Value differs.
		MyUtils.changeText (field, MyUtils.getString("S_TOTAL_REWARD"));

		Transform viewport = rewardPanel.transform.Find ("Viewport");
		GameObject block = viewport.transform.Find (blockName).gameObject;
		Transform blockValue = block.transform.Find ("Value");
		MyUtils.changeText (blockValue, value.ToString());
	}

	public void doDecrLevel()
	{
		SoundManager.playClickButton();
		// Clamped at 30: from 35, for example, it drops to 25 and is then raised back to 30.
		level -= LEVEL_ADJUSTMENT_VALUE;
		if (level < 30) {
			level = 30;
		}
		updateLevelDisplay ();
		updateRewardDisplay ();

		// Saved after the displays are refreshed, so the next Awake restores the same level.
		UserPref.setChallengeHeroLevel (level);
	}

	public void doIncrLevel()
	{
		SoundManager.playClickButton();
		level += LEVEL_ADJUSTMENT_VALUE;
		if (level > 300) {
			level = 300;
		}
		updateLevelDisplay ();
		updateRewardDisplay ();

		UserPref.setChallengeHeroLevel (level);
	}

	public void doSubmit()
	{
		SoundManager.playClickButton();
		// proceedCreation runs only if the player confirms.
		scene.confirm("S_CONFIRM_CREATE_CHALLENGE", proceedCreation);
	}

	public void doHideControlPanel()
	{
		SoundManager.playClickButton ();

		this.hideControlPanel ();
	}

	public override bool processEscFunc ()
	{
		// Call base method
		base.processEscFunc ();

		// Hide control panel.
		if (controlPanel.activeInHierarchy) {
			this.hideControlPanel ();
			return true;
		}

		return false;
	}

	void proceedCreation()
	{
		hideControlPanel ();

		scene.showLoadingAnim (1.0f);
		// The mask stays on until the server callback runs, which blocks further input during the
		// request.
		mask.SetActive (true);

		// Send create challenge request
		String userId = UserPref.getUserId();
		string token = UserPref.getToken();

		// The challenge is built from the hero type chosen in doClickBlock at the current level.
		Monster monster = Monster.getInstance (selectedHeroType, level);
		monster.setAsHero ();

		Singleton<ConnManager>.Instance.createHeroChallenge(userId,
															token,
															monster,
															delegate(bool result, int respCode, JsonData data)
		{
			scene.hideLoadingAnim();
			mask.SetActive (false);

			if (result) {
				// A token is spent only when the server accepted the challenge, and the game data
				// is saved right after.
				GameData.instance.decreaseToken();
				GameData.save();
				scene.showSavingMask(true);

				if (ChallengeScene.instance != null)
					ChallengeScene.instance.didCreateChallenge(selectedHeroType, level);

				SoundManager.play("okay");
			} else if (respCode == 5)
			{
				alert("S_ALERT_YOUR_CHALLENGE_ALREADY_EXISTS");
				SoundManager.playError();
			} else {
				this.logWarning("create challenge failed! respCode: " + respCode);
				alert("S_ALERT_CONNECTION_ERROR");
				SoundManager.playError();
			}
			
			// Close dialog
			hide ();
		});
	}
}
