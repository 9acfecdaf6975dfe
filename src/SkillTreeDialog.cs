using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using DG.Tweening;
using static MyUtils;


public class SkillTreeDialog : MyDialog
{
	public const float AUTO_HIDE_INFO_DIALOG_DURATION = 10;

	public GameObject lblPoints;

	public GameObject btnReset;
	public GameObject btnErase;

	public MyDialog skillInfoPanel;

	IEnumerator autoHideDlgCoroutine = null;

	// members
	Dictionary<PlayerSkill.Type, int> dataDic;
	int skillPoints;
	int clickedPoints;

	GameObject selectedSkillBlock;

	protected override void Start()
	{
		base.Start();

		// The info panel is shown only by showInfo.
		skillInfoPanel.gameObject.SetActive(false);	// initially hide

		// resize the display panel
		float h = displayPanel.getBoundarySize().y;
		setContentHeight(h);
	}

	protected override void initText()
	{
		base.initText();

		// title
		{
			string text = null;

			text = getString("S_SKILL_TREE_DLG_TITLE") + ":";
			changeText(lblTitle, text);
			
			// lblPoints is a child of lblTitle
			float w = lblTitle.getActualWidth();
			Vector3 v = lblPoints.transform.localPosition;
			// Places the points label 10 units after the end of the title text, so it follows the
			// translated title length.
			v.x = lblTitle.transform.localPosition.x + w + 10;
			lblPoints.transform.localPosition = v;
		}
	}

	void initData()
	{
		// re-init data of the tree
		dataDic = new Dictionary<PlayerSkill.Type, int>(GameData.instance.getSkillData());

		// re-init number of skill points
		skillPoints = GameData.instance.getSkillPoints();

		// re-init counting number of skill points that player consumed/clicked
		clickedPoints = 0;

		// re-init selection
		selectedSkillBlock = null;
	}

	public override bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true)
	{
		if (base.show(mode, bPlaySoundEffect))
		{
			initData();
			updateDisplay();

			RectTransform rt = displayPanel.GetComponent<RectTransform>();
			Vector2 w1 = rt.GetSize();

			GameObject go = displayPanel.transform.parent.gameObject;
			RectTransform prt = go.GetComponent<RectTransform>();
			Vector2 w2 = prt.GetSize();

			// Offsets the display panel by half the width difference to centre it in its parent.
			// Example: a 1200 wide panel in an 800 wide parent gets x = -200.
			float x = -(w1.x - w2.x) / 2;
			displayPanel.transform.localPosition = new Vector2(x, 0);

			return true;
		}

		return false;
	}

	public override bool hide(AnimationMode mode = AnimationMode.Unknown, bool bPlaySoundEffect = true)
	{
		if (base.hide(mode, bPlaySoundEffect))
		{
			skillInfoPanel.hide();

			return true;
		}

		return false;
	}
	
	public void updateDisplay()
	{
		// display number of skill points
		{
			string txt = skillPoints.ToString();
			changeText(lblPoints, txt);
		}

	
		// the consumed point is more than zero
		if(clickedPoints>0){
			btnErase.SetActive(true);
			btnReset.SetActive(false);
		}
		// the consumed point is zero
		else{
			btnErase.SetActive(false);
			btnReset.SetActive(true);
			int n = getConsumedPoints();
			if(n>0){
				enableButton(btnReset);
			}else{
				disableButton(btnReset);
			}
		}

		// display skill level for each block
		Transform group = displayPanel.transform;
		foreach (Transform row in group)
		{
			foreach (Transform col in row)
			{
				SkillBlock sb = col.GetComponent<SkillBlock>();
				if (sb != null)
				{
					if (sb.skillType == PlayerSkill.Type.Unknown)
					{
						logWarning("unknown skill type!");
					}
					else
					{
						int level = getSkillLevel(sb.skillType);

						if(level>0)
							sb.highlight();
						else
							sb.restoreColor();
						
						Transform lvPanel = sb.transform.Find("Lv Panel");
						Transform lvText = lvPanel.Find("Level");
						changeText(lvText, level.ToString());
					}
				}
			}
		}		
	}

	public void doSelectBlock()
	{
		GameObject go = getSelectedGUI();
		SkillBlock block = go.GetComponent<SkillBlock>();

		if(block.skillType==PlayerSkill.Type.Unknown)
		{
			logWarning("unknown skill type!!!");
		}

		// The first click on a block only previews it. A second click on the same block spends a
		// point.
		if(selectedSkillBlock!=go)
		{
			// preview the information of the skill
			selectedSkillBlock = go;
			showInfo(block, true, true);
		}
		else
		{
			// Checks run in this order: a free point, the level cap of 10, an unlocked parent,
			// then the player's required level. Only the first failing check is reported.
			if (skillPoints > 0)
			{
				int level = getSkillLevel(block.skillType);
				
				if (level < 10)
				{
					PlayerSkill.Type parent = PlayerSkill.getParentSkill(block.skillType);

					bool bWasUnlocked;

					if (parent != PlayerSkill.Type.Unknown)
					{
						int currLv = getSkillLevel(parent);
						// A skill with a parent stays locked until that parent is at level 1 or
						// more.
						bWasUnlocked = (currLv > 0);
					}
					else
					{
						bWasUnlocked = true;	// unlocked
					}

					if (bWasUnlocked)
					{
						int reqLevel = PlayerSkill.getRequiredLevel(block.skillType, level);
						int currLevel = GameData.instance.playerData.level;

						if (currLevel >= reqLevel)
						{
							// update number of skill points
							skillPoints--;
							
							// update counting skill points the user consumed
							clickedPoints++;
							
							// increase the skill level
							increaseSkillLevel(block.skillType);

							SoundManager.play("beep3", 0, false);

							// update display
							updateDisplay();
							
							// refresh information
							showInfo(block, false, false);
						}
						else
						{
							SoundManager.playError();

							string msg = getString("S_GROWL_SKILL_REQ_LEVEL", reqLevel);
							scene.growl(msg);
						}
					}
					else
					{
						SoundManager.playError();
						scene.growl("S_GROWL_SKILL_IS_LOCKED");
					}
				}
				else
				{
					SoundManager.playError();
					scene.growl("S_GROWL_SKILL_LEVEL_REACHES_MAXIMUM");
				}
			}
			else
			{
				SoundManager.playError();
				scene.growl("S_GROWL_SKILL_POINTS_NOT_ENOUGH");
			}
		}
	}

	// preview the detail information of the specify skill
	public void showInfo(SkillBlock sb, bool bPreview, bool bPlaySoundEffect)
	{
		if(sb==null){
			logWarning("skill block is null!");
			return;
		}

		GameObject go = sb.gameObject;

		// look up current skill level
		int level = getSkillLevel(sb.skillType);

		// get skill data
		PlayerSkill ps = PlayerSkill.getInstance(sb.skillType, level);
		
		if(ps!=null){
			// reset position and size of the dialog

			skillInfoPanel.gameObject.SetActive(true);

			// update name and description in dialog
			GameObject lblNameObj = skillInfoPanel.transform.Find("Name").gameObject;
			GameObject lblDescObj = skillInfoPanel.transform.Find("Desc").gameObject;

			// update text
			changeText(lblNameObj, ps.getName());
			changeText(lblDescObj, ps.getDesc(bPreview));

			// update size
			float h = lblDescObj.getActualHeight();
			float offsetTopY = lblDescObj.getRTTop();
			float offsetBottomY = lblDescObj.getRTBottom();
			skillInfoPanel.SetHeight(h + offsetTopY + offsetBottomY);

			// keep the info panel shown next to the skill block
			// default position:	below the skill block, aligned to its left edge

			#region  adjust the position of skill info panel
			// get scale factor of the skill tree dialog
			float sx = targetScale.x;
			float sy = targetScale.y;

			// skill tree dialog position
			Vector3 skillTreeDlgPos = this.transform.position;

			Vector3 skillInfoItemPos = go.transform.position;	// neighbor skill block item

			Vector2 skillInfoItemSize = go.getBoundarySize() * sy;
			Vector2 skillInfoSize = skillInfoPanel.getBoundarySize() * sy;
			
			float diffX = 0;
			float diffY = 0;
			
			float anchorOffsetX = 0;
			float anchorOffsetY = 0;

			// get the size of anchor
			GameObject anchor = skillInfoPanel.transform.Find("Anchor").gameObject;
			Vector2 anchorSize = new Vector2(53, 22) * sy;
			Vector2 anchorRect = anchor.getBoundarySize() * sy;

			{
				// the offset between detail panel and skill block 
				float diffPosX = skillInfoItemPos.x - skillTreeDlgPos.x;
				float diffPosY = skillInfoItemPos.y - skillTreeDlgPos.y;
				
				// because the block item size is changed on the scene.
				float offsetPosX = diffPosX / sx;
				float offsetPosY = diffPosY / sy;
				
				// change to detail panel's position
				if (offsetPosX > 400)
				{
					diffX = -(skillInfoSize.x - skillInfoItemSize.x);

					anchorOffsetX = (skillInfoSize.x - anchorSize.x * 2 - anchorRect.x);
				}
				
				// the panel is not showed in the bottom of the scene
				if (offsetPosY < -600)
				{
					diffY = (skillInfoSize.y + skillInfoItemSize.y + AUTO_HIDE_INFO_DIALOG_DURATION * sy);
					
					anchorSize.y = -(skillInfoSize.y + anchorSize.y);
				}
				else
				{
					diffY = -(AUTO_HIDE_INFO_DIALOG_DURATION * sy);
				}
				
			}

			// change gui position
			skillInfoPanel.transform.position = new Vector2(skillInfoItemPos.x + diffX, 
			                                                skillInfoItemPos.y - skillInfoItemSize.y + diffY);
			// for unit scale
			anchor.transform.localPosition = new Vector2(anchorSize.x + anchorOffsetX,
			                                             anchorSize.y + anchorOffsetY) / sy;
			#endregion

			// set arrow
			anchor.transform.localScale = (anchorSize.y > 0) ? new Vector2(1, 1) : new Vector2(1, -1);
			
			// reset state of dialog
			skillInfoPanel.completeAnimation();
					
			skillInfoPanel.show(MyDialog.AnimationMode.Slide, bPlaySoundEffect);
		}
		else
		{
			logWarning("there is no skill existed.");
		}

		// Stops the previous timer so it cannot hide the panel early. The panel hides 10 seconds
		// after it was last shown.
		if (autoHideDlgCoroutine != null){
			StopCoroutine(autoHideDlgCoroutine);
		}
		autoHideDlgCoroutine = hideSkillInfo(AUTO_HIDE_INFO_DIALOG_DURATION);
		StartCoroutine(autoHideDlgCoroutine);
	}

	public void doHideSkillInfo()
	{
		skillInfoPanel.hide();
		
		if (autoHideDlgCoroutine != null)
		{
			StopCoroutine(autoHideDlgCoroutine);
			autoHideDlgCoroutine = null;
		}
	}

	// coroutine
	public IEnumerator hideSkillInfo(float delay = 0)
	{
		yield return new WaitForSeconds(delay);
		skillInfoPanel.hide();
	}

	public override void doClose(AnimationMode mode = AnimationMode.Unknown)
	{
		base.doClose(mode);

		// Closing discards unsaved clicks without writing them to GameData.
		dataDic = null;
		skillPoints = 0;
		clickedPoints = 0;
	}

	public void doOkay()
	{
		// Saving is refused while isAbleToClickButton returns false, and the pending data is kept.
		if(isAbleToClickButton()){
			GameData.instance.setSkillData(dataDic);
			GameData.instance.setSkillPoints(skillPoints);

			updatePlayer();

			dataDic = null;
			skillPoints = 0;
			clickedPoints = 0;

			hide();
		}else{
			scene.growl("S_GROWL_DISABLE_UI_TEMPORARILY");	// set delay to indicate that user can't hide dialog once time
			SoundManager.play("error");
		}
	}

	// get how many skill points player have consumed
	int getConsumedPoints()
	{
		Monster monster = GameData.instance.playerData;
		int level = monster.level + monster.summitLv;
		// Points already spent, as total earned minus points still unspent. Example: level 8 with
		// summitLv 2 and 3 unspent points gives 8 + 2 - 1 - 3 = 6.
		return level - 1 - skillPoints;
	}

	public void doRest()
	{
		// used to change to money
		int n = getConsumedPoints();

		Sprite sprite = getSpriteFromSheet("icon_gem");
		const int EXCHANGE_RATE = 2;
		// Resetting costs 2 gems per spent point, so 6 spent points cost 12 gems.
		int reqNumber = n * EXCHANGE_RATE;
		string num = reqNumber.ToString();

		scene.confirmCust( "S_CONFIRM_RESET_PLAYER_SKILL",
		                       delegate { 
									// consume gem
									if(GameData.instance.decreaseGem(reqNumber)){
				                        GameData.instance.resetSkillData();
				                        initData();
				                        updateDisplay();
				                        
				                        // update player information in the scene
				                        scene.showPlayerInfo(true);	// re-display
				                        
				                        // update player on the GameScene
				                        updatePlayer();
				                        
				                        SoundManager.play("reset");
									}else{
										SoundManager.playError();
										scene.alert("S_ALERT_GEM_IS_NOT_ENOUGH");
									}
		                       	},      
		                       	null,
		                       	sprite, num);
	}

	public void doErase()
	{
		initData();
		updateDisplay();
	}

	// if the skill level is 0, it means the skill wasn't activated.
	public int getSkillLevel(PlayerSkill.Type skillType)
	{
		// A skill missing from the dictionary counts as level 0, which means not yet learned.
		// dataDic must have been set by initData before this is called.
		if (dataDic.ContainsKey(skillType))
			return dataDic[skillType];
		else
			return 0;
	}
	
	// return whether the skill level was increased.
	public bool increaseSkillLevel(PlayerSkill.Type skillType)
	{
		bool b = false;
		
		if (skillType != PlayerSkill.Type.Unknown)
		{
			if (dataDic.ContainsKey(skillType))
			{
				int currLv = dataDic[skillType];
				
				// Keeps the level within 1 to 10, the same cap that doSelectBlock checks.
				if (currLv < 10)
				{
					dataDic[skillType]++;
					b = true;
				}
			}
			else
			{
				dataDic[skillType] = 1;	// first level
				b = true;
			}
		}
		else
		{
			logWarning("unknown skill type!");
		}
		
		return b;
	}

	// update some object that might be influenced by skill
	void updatePlayer()
	{
		if (GameScene.instance != null)
		{
			Player player = GameScene.instance.getPlayer();
			if (player != null)
			{
				// Walk speed and pick radius are recomputed because they are derived from skill
				// levels. This runs after saving and after a reset.
				player.initWalkSpeed();
				player.initPickRadius();	// refresh pick radius
				
			}
		}
	}
}
