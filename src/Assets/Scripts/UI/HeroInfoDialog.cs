/*
 * Shows one challenge's hero: its animated sprite, stats, attribute bars, HP bar, level-based
 * rewards, a countdown, a vertical list of damage records and a horizontal row of companions.
 * show(c) has to bind the Challenge before anything else works, since most methods read the
 * challenge field without a null check. Update calls tick roughly once a second, which decrements
 * the shared challenge.remainTime and refreshes every companion's help cooldown from GameData. The
 * fight button stays disabled until selectFriend picks a companion, and then doFight spends
 * stamina and hands the challenge to TempData. Clicking a record opens a reward popup that hides
 * itself after three seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class HeroInfoDialog : MyDialog {
	public GameObject imgPanel;
	public GameObject lblLevel, lblRemainTime, infoPanel, attrPanel;
	public GameObject hpBar, hpInnerBar, lblHp, btnFight;
	public GameObject lblRecordField;
	public GameObject recordsPanel;
	public GameObject lblCompanionsField;
	public GameObject companionsPanel;
	public GameObject lblRewardGem, lblRewardMoney, lblRewardMaterial;
	public GameObject templateMonsterBlock, monsterDisplayPanel;

	public MyDialog rewardPopupDlg;

	/// <summary>
	/// Set by show; tick decrements remainTime on this same object, so the countdown changes the
	/// caller's Challenge, not a copy.
	/// </summary>
	Challenge challenge; //assume reference is always correct

	/// <summary>
	/// Accumulates frame time for the once-per-second tick in Update.
	/// </summary>
	float elapsedTime=0;

	/// <summary>
	/// Remembered so selectFriend can turn off the previous block's highlight before highlighting a
	/// new one.
	/// </summary>
	GameObject selectedFriendBlock;
	/// <summary>
	/// Compared in doClickRecordBlock to tell a second click on the same record, which closes the
	/// popup, from a click on a new one.
	/// </summary>
	GameObject selectedRecordBlock;

	/// <summary>
	/// Handle of the pending auto-hide coroutine, kept so a new record click can stop it before it
	/// hides a freshly opened popup.
	/// </summary>
	IEnumerator autoHideDlgCoroutine;

	protected override void Awake(){
		base.Awake ();
		// Templates stay inactive and are only cloned; showRecords and showCompanions activate
		// each clone.
		templateBlock.SetActive (false);
		templateMonsterBlock.SetActive (false);
	}

	protected override void Update(){
		base.Update ();
		elapsedTime += Time.deltaTime;
		// Any overshoot is discarded, so the real interval is a little over a second: with 0.3 s
		// frames the sum goes 0.3, 0.6, 0.9, 1.2, ticks, and the extra 0.2 is lost.
		if(elapsedTime>1.0){
			elapsedTime=0f;
			tick();
		}
	}

	protected override void initText(){
		base.initText();
		string text=MyUtils.getString("S_HERO_INFO_DLG_TITLE");
		MyUtils.changeText(lblTitle,text);
		MyUtils.changeTextWithKey(lblRecordField,"S_CHALLENGE_RECORDS");
		MyUtils.changeTextWithKey(lblCompanionsField,"S_CHALLENGE_COMPANIONS");

		Transform t=btnFight.transform.Find("Text");
		MyUtils.changeTextWithKey(t, "S_FIGHT");
	}

	/// <summary>
	/// Companion cooldowns are re-read from GameData on every tick, while the challenge timer is
	/// decremented locally.
	/// </summary>
	private void tick(){
		if(challenge!=null){
			challenge.remainTime--;
			_updateRemainTime();
		}
		foreach(Transform t in monsterDisplayPanel.transform){
			var block=t.gameObject;
			updateCompanionRemainTime(block);
		}
	}

	/// <summary>
	/// Nothing changes if base.show refuses. Otherwise the previous challenge's selectedFriend is
	/// cleared so a companion choice does not carry over, and this also happens when c is the same
	/// object. Both selection blocks are reset, and the fight button is disabled until selectFriend
	/// enables it.
	/// </summary>
	public bool show(Challenge c){
		if(base.show(MyDialog.AnimationMode.Slide)){
			if(challenge!=null){
				challenge.selectedFriend=null;
			}
			challenge=c;
			selectedFriendBlock=null;
			selectedRecordBlock=null;
			rewardPopupDlg.gameObject.SetActive(false);

			updateDisplay();
			MyUtils.disableButton(btnFight,true,"Text");
			return true;
		}
		return false;
	}

	private void updateDisplay(){
		var c=challenge;

		//update img
		Transform imgTransform=imgPanel.transform.Find("Image");
		
		// A static walk frame is set first, and then setupImageAnimation attaches the animated
		// frames.
		Sprite sp=Monster.getSpriteByType(c.hero.type,"walk_1");
		MyUtils.changeSprite(imgTransform,sp);
		string filename=Monster.getFilenameByType(c.hero.type);
		setupImageAnimation(imgTransform.gameObject,filename,"monsters_atlas");

		MyUtils.changeText(lblLevel,"L"+c.hero.level);
		Transform nameT=infoPanel.transform.Find("Name");
		Transform classT=infoPanel.transform.Find("Class");
		Transform maxHpT=infoPanel.transform.Find("Max HP");
		string heroName=Monster.getDefaultName(c.hero.type);
		string className=Monster.getClassName(c.hero.type);
		MyUtils.changeText(nameT,heroName);
		MyUtils.changeText(classT,MyUtils.getString("S_CLASS")+": "+className);
		MyUtils.changeText(maxHpT,MyUtils.getString("S_MAX_HP")+": "+c.hero.maxHp);

		//update attr
		Transform ft=attrPanel.transform.Find("Field Panel"); //field titles
		MyUtils.changeText(ft.transform.Find("CON"),MyUtils.getString("S_CON"));
		MyUtils.changeText(ft.transform.Find("STR"),MyUtils.getString("S_STR"));
		MyUtils.changeText(ft.transform.Find("DEX"),MyUtils.getString("S_DEX"));
		MyUtils.changeText(ft.transform.Find("INT"),MyUtils.getString("S_INT"));

		// An attribute value of SCALE fills the whole bar panel: con 7 on a 200-wide panel gives a
		// 140-wide bar.
		float SCALE=10f;
		Transform bt=attrPanel.transform.Find("Bar Panel");
		float barPanelWidth=bt.GetWidth();
		Dictionary<string,float> prototypeAttr=Monster.getPrototypeAttr(c.hero.type);
		float barRatio=prototypeAttr["con"]/SCALE;
		Transform tchild=bt.transform.Find("CON");
		tchild.SetWidth(barPanelWidth*barRatio);
		barRatio=prototypeAttr["str"]/SCALE;
		tchild=bt.transform.Find("STR");
		tchild.SetWidth(barPanelWidth*barRatio);
		barRatio=prototypeAttr["dex"]/SCALE;
		tchild=bt.transform.Find("DEX");
		tchild.SetWidth(barPanelWidth*barRatio);
		barRatio=prototypeAttr["inte"]/SCALE;
		tchild=bt.transform.Find("INT");
		tchild.SetWidth(barPanelWidth*barRatio);


		//update hp
		float ratio=(float)c.hero.hp/c.hero.maxHp;
		if(ratio>1f){
			ratio=1f;
		}
		float hpWidth=hpBar.GetWidth();
		int innerHpWidth=Mathf.RoundToInt(hpWidth*ratio);
		hpInnerBar.SetWidth(innerHpWidth);
		
		MyUtils.changeText(lblHp,c.hp.ToString());

		//update reward
		MyUtils.changeText(lblRewardGem,Challenge.getRewardGem(challenge.level).ToString());
		MyUtils.changeText(lblRewardMoney,Challenge.getRewardMoney(challenge.level).ToString());
		MyUtils.changeText(lblRewardMaterial,Challenge.getRewardMaterial(challenge.level).ToString());

		_updateRemainTime();
		showRecords();
		showCompanions();

		attemptShowTutorialPanel();
	}

	/// <summary>
	/// Shows the tutorial at most once per saved tip count: the count is increased before the panel
	/// opens, so later opens see 1 and skip it.
	/// </summary>
	private void attemptShowTutorialPanel(){
		if(tutorialPanel!=null && !tutorialPanel.activeInHierarchy){ //check .activeInHierarchy not .activeSelf
			string tag = "HeroInfoDialog_Tutorial";
			int count=GameData.instance.getTipCount(tag);
			if(count<1){
				GameData.instance.increaseTipCount(tag);
				showTutorialPanel();
			}
		}
	}

	/// <summary>
	/// Rows stack downward: row i sits at y = -(i*(height+10)), so with 60-high blocks row 2 is at
	/// -140. Content height is count*(height+10), and the panel is scrolled back to the top
	/// afterwards.
	/// </summary>
	private void showRecords(){
		if(challenge==null){
			return;
		}
		MyUtils.removeAllChildren(displayPanel);
		var recs=challenge.records;
		int i=0;
		Vector2 size=templateBlock.GetSize();
		float paddingRow=10f;
		foreach(ChallengeRecord cr in recs){
			var obj=Instantiate(templateBlock) as GameObject;
			obj.name="Record "+i;
			obj.transform.SetParent(displayPanel.transform);
			obj.transform.localScale=Vector2.one;
			obj.SetActive(true);

			float xPos=0f;
			float yPos=-(i*(size.y+paddingRow));
			obj.transform.localPosition=new Vector2(xPos,yPos); //need this line to set pos

			Transform t=obj.transform.Find("Name");
			// The uid is followed by the record's count in yellow rich text.
			var uid=cr.uid+" <color=yellow><size=24>("+cr.count+")</size></color>";
			MyUtils.changeText(t,uid);
			// Damage as a percentage of the hero's max HP with one decimal: 250 damage against
			// 1000 maxHp shows "25.0%".
			float ratio=cr.damage*100f/challenge.hero.maxHp;
			t=obj.transform.Find("Damage");
			uid=cr.damage.ToString()+" <color=#f60><size=24>("+ratio.ToString("F1")+"%)</size></color>";
			MyUtils.changeText(t,uid);

			MyCustValue mcv=obj.GetComponent<MyCustValue>();
			// This index is how showRewardInfo maps a clicked block back to challenge.records.
			mcv.num1=i; //assume the list does not change within this dialog

			i++;
		}
		float height=i*(size.y+paddingRow);
		setContentHeight(height);

		displayPanel.transform.localPosition=new Vector2(0f,0f); 
	}

	/// <summary>
	/// Companions are laid out left to right at x = i*blockWidth, and the panel width is set to
	/// count*blockWidth so it fits all of them.
	/// </summary>
	private void showCompanions(){
		if(challenge==null){
			return;
		}
		MyUtils.removeAllChildren(monsterDisplayPanel);
		int i=0;
		Vector2 size=templateMonsterBlock.GetSize();
		List<string> friendUidsList=new List<string>();
		// The uids of the player's friends decide which companions show the Friend Icon; a null
		// friend list means no icons.
		if(TempData.instance.friendList!=null){
			foreach(Friend f in TempData.instance.friendList){
				friendUidsList.Add(f.uid);
			}
		}
		foreach (Friend f in challenge.companions) {
			var obj=Instantiate(templateMonsterBlock) as GameObject;
			obj.name="Friend "+i;
			obj.transform.SetParent(monsterDisplayPanel.transform);
			obj.transform.localScale=Vector2.one;
			obj.SetActive(true);

			float xPos=size.x*i;
			float yPos=0f;
			obj.transform.localPosition=new Vector2(xPos,yPos); //need this line to set pos

			MyCustValue mcv=obj.GetComponent<MyCustValue>();
			// num1 is read by selectFriend and showFriendInfo, and str1 by
			// updateCompanionRemainTime.
			mcv.num1=i; //assume the list does not change within this dialog
			mcv.str1=f.uid;

			Transform t,tl;
			tl=obj.transform.Find("Image Panel");
			float panelWidth=tl.GetWidth();
			MyUtils.removeAllChildren(tl);
			var iobj=f.monster.createImageObj(panelWidth);
			iobj.transform.SetParent(tl);
			iobj.transform.localScale=Vector2.one;
			// Places the image at the centre of the square image panel.
			iobj.transform.localPosition=new Vector2(panelWidth/2f,panelWidth/2f); //need this line to set pos
			
			t=obj.transform.Find("Name");
			MyUtils.changeText(t,f.uid);
			t=obj.transform.Find("Level");
			MyUtils.changeText(t,"lv "+f.monster.level);
			var icon=obj.transform.Find("Friend Icon").gameObject;
			icon.SetActive(friendUidsList.Contains(f.uid));
			// Must come after str1 is set, since the method reads the uid from it.
			updateCompanionRemainTime(obj);

			i++;
		}
		float width=i*size.x;
		monsterDisplayPanel.SetWidth(width);

		monsterDisplayPanel.transform.localPosition=new Vector2(0f,0f); 
	}

	/// <summary>
	/// While a companion's help cooldown is above zero, its countdown is shown and its click
	/// handler is disabled so it cannot be picked. At zero or below, the panel hides, clicks are
	/// enabled and unmarkFriendHelp is called, which happens again on every tick for each available
	/// companion.
	/// </summary>
	private void updateCompanionRemainTime(GameObject gobj){
		MyCustValue mcv=gobj.GetComponent<MyCustValue>();
		string uid=mcv.str1;
		var subPanel=gobj.transform.Find("RemainTime Panel").gameObject;
		var tLabelObj=subPanel.transform.Find("Time").gameObject;
		int remainTime=GameData.instance.getFriendHelpRemainTime(uid);
		string timeStr=MyUtils.getTimeStringShort(remainTime);
		MyUtils.changeText(tLabelObj,timeStr);
		if(remainTime>0){
			subPanel.SetActive(true);
			var mmch=gobj.GetComponent<MyMouseClickHandler>();
			mmch.enabled=false;
		}else{
			subPanel.SetActive(false);
			var mmch=gobj.GetComponent<MyMouseClickHandler>();
			mmch.enabled=true;
			GameData.instance.unmarkFriendHelp(uid);
		}
	}

	/// <summary>
	/// Picks a random clip from six cases. Three cases give the three idle frames, two give the two
	/// walk frames, and one gives the "take" frame repeated three times. The sprite list is cleared
	/// first, so frames from the previous clip never mix in.
	/// </summary>
	private void setupImageAnimation(GameObject imgObj, string mainFilename, string spriteSheetName){
		var imgAnim=imgObj.GetComponent<MyImageAnimation>();
		if(imgAnim!=null && mainFilename!=null && spriteSheetName!=null){
			string filename=null;
			Sprite sprite=null;
			imgAnim.clearSpriteList();
			imgAnim.mainFilename=mainFilename;
			imgAnim.spriteSheetName=spriteSheetName;
			int rnd=MyUtils.randomInt(6);
			switch(rnd){
				case 0:
				case 3:
				case 4:{ //idle
					filename=mainFilename+"-idle_1";
					sprite=MyUtils.getSpriteFromSheet(filename,spriteSheetName);
					imgAnim.addSprite(sprite);
					filename=mainFilename+"-idle_2";
					sprite=MyUtils.getSpriteFromSheet(filename,spriteSheetName);
					imgAnim.addSprite(sprite);
					filename=mainFilename+"-idle_3";
					sprite=MyUtils.getSpriteFromSheet(filename,spriteSheetName);
					imgAnim.addSprite(sprite);
				}break;
				case 1:{ //take
					for(int i=0;i<3;i++){
						filename=mainFilename+"-take";
						sprite=MyUtils.getSpriteFromSheet(filename,spriteSheetName);
						imgAnim.addSprite(sprite);
					}
				}break;
				case 2:
				case 5:{ //walk
					filename=mainFilename+"-walk_1";
					sprite=MyUtils.getSpriteFromSheet(filename,spriteSheetName);
					imgAnim.addSprite(sprite);
					filename=mainFilename+"-walk_2";
					sprite=MyUtils.getSpriteFromSheet(filename,spriteSheetName);
					imgAnim.addSprite(sprite);
				}break;
			}
			// Registers this method as the finish callback only when none is set, so repeated
			// setups do not replace an existing callback.
			if(imgAnim.onFinishCB==null){
				imgAnim.onFinishCB=new MyImageAnimation.OnFinishDelegate(setupImageAnimation);
			}
		}else{
			logWarning("parameters are worng! imgAnim: "+imgAnim+", mainFilename: "+mainFilename+", spriteSheetName: "+spriteSheetName);
		}
	}

	/// <summary>
	/// Does nothing before show has bound a challenge, which matters because the first ticks may
	/// run before that.
	/// </summary>
	private void _updateRemainTime(){
		if(challenge!=null){
			int remainTime=challenge.remainTime;
			string text=MyUtils.getTimeStringShort(remainTime);
			MyUtils.changeText(lblRemainTime,text);
		}
	}

	//------------------------------------------------------------------------------

	public void doFight(){
		// A companion is required, and without one the player gets an alert and an error sound.
		if(challenge.selectedFriend==null){
			scene.alert("S_ALERT_CHALLENGE_NO_COMPANION");
			SoundManager.playError();
			return;
		}

		// Fighting costs 10 stamina, and the same number is the gem price of a refill in the else
		// branch.
		int gemCost=10;
		if(GameData.instance.stamina>=gemCost){

			GameData.instance.decreaseStamina(10);
			if(challenge.selectedFriend!=null){
				// Marks the companion as used, which starts the cooldown that
				// updateCompanionRemainTime reads and displays.
				GameData.instance.markFriendHelp(challenge.selectedFriend.uid);
			}else{
				logWarning("there is no selected friend!");
			}

			// The challenge reaches the fight through TempData, and ChallengeScene is only told to
			// proceed if it exists.
			TempData.instance.currChallenge=challenge;
			if(ChallengeScene.instance!=null){
				ChallengeScene.instance.readyToGo();
			}
		}else{
			SoundManager.playError();
			Sprite icon=MyUtils.getSpriteFromSheet("icon_gem");
			int gemRequired=gemCost;
			// Confirming spends the gems and adds 100 stamina, and on success refreshes the
			// scene's player info and stamina display. It does not start the fight, so the player
			// has to press fight again.
			scene.confirmCust("S_CONFIRM_RESTORE_STAMINA",
				()=>{
					var gd=GameData.instance;
					if(gd.decreaseGem(gemRequired)){
						gd.increaseStamina(100);
						if(ChallengeScene.instance!=null){
							ChallengeScene.instance.showPlayerInfo(true);
							ChallengeScene.instance.updateStamina();
						}
						SoundManager.play("restore");
						scene.alert("S_ALERT_STAMINA_IS_RESTORED");
					}else{
						scene.alert("S_ALERT_GEM_IS_NOT_ENOUGH");
						SoundManager.playError();
					}
				},null,icon,gemRequired.ToString()
			);
		}
	}

	/// <summary>
	/// The new block is stored even when its index is out of range, but only a valid index sets
	/// selectedFriend, highlights the block and enables the fight button.
	/// </summary>
	public void selectFriend(GameObject block){
		if(selectedFriendBlock != null){
			var panel=selectedFriendBlock.transform.Find("Highlighted BG").gameObject; //unselect
			panel.SetActive(false);
		}
		selectedFriendBlock=block;
		SoundManager.playClickButton();

		MyCustValue mcv=block.GetComponent<MyCustValue>();
		int index=mcv.num1;
		if(index < challenge.companions.Count){
			challenge.selectedFriend=challenge.companions[index];
			var panel=selectedFriendBlock.transform.Find("Highlighted BG").gameObject; //select
			panel.SetActive(true);
			
			MyUtils.enableButton(btnFight,true,"Text");
		}
	}

	private void showFriendInfo(GameObject block){
		MyCustValue mcv=block.GetComponent<MyCustValue>();
		int index=mcv.num1;
		if(index < challenge.companions.Count){
			Friend f=challenge.companions[index];
			scene.showMonsterInfo(f.monster,ItemInfoDialog.Mode.Unknown);
		}
	}

	public void didLeftClickFriend(Transform t){
		selectFriend(t.gameObject);
	}

	/// <summary>
	/// Right-click opens companion info only on the Steam platform; didLongPressFriend gives the
	/// same info without a platform check.
	/// </summary>
	public void didRightClickFriend(Transform t){
		if(GameManager.isPlatformSteam()){
			showFriendInfo(t.gameObject);
		}else{
			log("right click function can only be triggered in steam version.");
		}
	}

	public void didLongPressFriend(Transform t){
		showFriendInfo(t.gameObject);
	}

	/// <summary>
	/// A second click on the same record while the popup is visible closes it, and any other click
	/// rebuilds the popup for the clicked block. The pending auto-hide is stopped first in both
	/// cases.
	/// </summary>
	public void doClickRecordBlock(){
		var block=MyUtils.getSelectedGUI();
		if(autoHideDlgCoroutine!=null){
			StopCoroutine(autoHideDlgCoroutine);
			autoHideDlgCoroutine=null;
		}
		if(selectedRecordBlock == block && rewardPopupDlg.isVisible()){
			rewardPopupDlg.hide();
		}else{
			showRewardInfo(block);
		}
		selectedRecordBlock = block;
	}

	/// <summary>
	/// Rewards come from challenge.calculateReward(record damage), and a row is added only for
	/// amounts above zero. The popup is count*rowHeight+10 high and widestRow+10 wide, but at least
	/// 180 wide: two 30-high rows with the widest at 120 give 180x70. It is placed 150 right and 45
	/// below the record block, rounded to whole units, and hides itself after 3 seconds.
	/// </summary>
	public void showRewardInfo(GameObject recordBlock){
		float maxWidth=0f;
		MyCustValue mcv=recordBlock.GetComponent<MyCustValue>();
		int index=mcv.num1;
		ChallengeRecord cr=null;
		if(index < challenge.records.Count){
			cr=challenge.records[index];
		}
		if(cr==null){
			logWarning("cannot get record data! index: "+index);
			return;
		}
		GameObject bodyPanel=rewardPopupDlg.transform.Find("Body").gameObject;
		//populate
		MyUtils.removeAllChildren(bodyPanel);
		Dictionary<string,int> rewards=challenge.calculateReward(cr.damage);
		int gemR=rewards["gem"];
		int moneyR=rewards["money"];
		int materialR=rewards["material"];
		int i=0;
		// Holds the last row's height, and every row is created with the same height of 30.
		float blockHeight=0;
		if(gemR>0){
			Sprite icon=MyUtils.getSpriteFromSheet("icon_gem");
			string text=gemR.ToString();
			GameObject block=createRewardBlock(i++,icon,text);
			blockHeight=block.GetHeight();
			float blockWidth=block.GetWidth();
			if(blockWidth>maxWidth){
				maxWidth=blockWidth;
			}
		}
		if(moneyR>0){
			Sprite icon=MyUtils.getSpriteFromSheet("icon_gold");
			string text=moneyR.ToString();
			GameObject block=createRewardBlock(i++,icon,text);
			blockHeight=block.GetHeight();
			float blockWidth=block.GetWidth();
			if(blockWidth>maxWidth){
				maxWidth=blockWidth;
			}
		}
		if(materialR>0){
			Sprite icon=MyUtils.getSpriteFromSheet("icon_material_random");
			string text=materialR.ToString();
			GameObject block=createRewardBlock(i++,icon,text);
			blockHeight=block.GetHeight();
			float blockWidth=block.GetWidth();
			if(blockWidth>maxWidth){
				maxWidth=blockWidth;
			}
		}
		float dlgPadding=5f;
		float dlgHeight=(i*blockHeight)+(dlgPadding*2);
		float dlgWidth=maxWidth+(dlgPadding*2);
		if(dlgWidth<180f){
			dlgWidth=180f;
		}
		rewardPopupDlg.SetSize(new Vector2(dlgWidth,dlgHeight));
		Vector3 pos=recordBlock.transform.position;
		pos.x=Mathf.RoundToInt(pos.x+150);
		pos.y=Mathf.RoundToInt(pos.y-45);
		rewardPopupDlg.transform.position=pos;
		autoHideDlgCoroutine=hideRewardInfo(3f);
		StartCoroutine(autoHideDlgCoroutine);
		rewardPopupDlg.show(MyDialog.AnimationMode.Slide);
	}

	/// <summary>
	/// Anchor and pivot are set to the top-left so localPosition counts from the body's top-left
	/// corner. Rows sit 5 in from the left and 5 down, then one height lower per index: index 1
	/// with height 30 lands at y = -35.
	/// </summary>
	private GameObject createRewardBlock(int index, Sprite sprite, string text){
		GameObject bodyPanel=rewardPopupDlg.transform.Find("Body").gameObject;
		var block=MyUtils.createImageTextPanel("Reward Block "+index,30,sprite,text,MyColor.textColorDark); //30pt height
		block.transform.SetParent(bodyPanel.transform);
		RectTransform rt=block.GetComponent<RectTransform>();
		rt.anchorMin = new Vector2(0, 1);
		rt.anchorMax = new Vector2(0, 1);
		rt.pivot = new Vector2(0, 1);
		float blockHeight=block.GetHeight();
		float yy=(0f-5f)+(index*(-blockHeight));
		block.transform.localPosition=new Vector2(5f,yy);
		return block;
	}

	/// <summary>
	/// selectedRecordBlock is cleared after hiding so the next click on the same record opens the
	/// popup instead of toggling it.
	/// </summary>
	public IEnumerator hideRewardInfo(float delay=0f){
		yield return new WaitForSeconds(delay);
		rewardPopupDlg.hide(MyDialog.AnimationMode.Slide,false);
		selectedRecordBlock=null;
	}
}
