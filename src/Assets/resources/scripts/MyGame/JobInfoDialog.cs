/*
 * Shows the details of one accepted job and lets the player finish or abandon it. show fills the
 * panels from the Job: target image, an optional quality icon, target number, message, remaining
 * time, offeror head, rewards and a progress bar. It enables Finish only when job.isFinished() is
 * true. doFinish, doAbandon and updateProgressBar all read the job that show stores, so show must
 * succeed first.
 */
using UnityEngine;
using UnityEngine.UI;

public class JobInfoDialog : MyDialog {
	//properties
	public GameObject infoPanel;
	public GameObject progressPanel;
	public GameObject btnFinish;
	public GameObject btnAbandon;
	public GameObject progressBar;

	// member variables
	private Job job;

	//---------- user define functions section -----------

	protected override void Start() {
		base.Start ();
	}

	protected override void initText() {
		base.initText();

		string tmpStr;

		tmpStr = MyUtils.getString("S_EVENT_INFO_DLG_TITLE");
		MyUtils.changeText(lblTitle, tmpStr);

		tmpStr = MyUtils.getString("S_DONE");
		GameObject field = btnFinish.transform.Find("Text").gameObject;
		MyUtils.changeText(field, tmpStr);

		tmpStr = MyUtils.getString("S_ABANDON");
		field = btnAbandon.transform.Find("Text").gameObject;
		MyUtils.changeText(field, tmpStr);
	}

	public bool show(Job aEvent) {
		// Returns false when the base show fails or aEvent is null; in either case the panels are
		// not filled.
		if (base.show(AnimationMode.Slide)) {
			if (aEvent != null) {
				job = aEvent;

				GameObject block = infoPanel;

				Transform dataPanel = block.transform.Find("Data Panel");

				// show image only
				Transform imgPanel = dataPanel.transform.Find("Image Panel");
				MyUtils.removeAllChildren(imgPanel);
				
				GameObject targetItemSpriteObj = job.createTargetImage(80f);
				targetItemSpriteObj.transform.SetParent(imgPanel);
				float imageWidth = targetItemSpriteObj.GetWidth();
				// Offsets the image half its width to the right and down inside the image panel.
				targetItemSpriteObj.transform.localPosition = new Vector2(imageWidth / 2f, -imageWidth / 2f);

				// show item quality if necessary
				if (job.type == Job.Type.OrderItems && (int)job.targetQuality > 1) {
					GameObject qualityIcon = GameManager.createQualityIcon(job.targetQuality);
					qualityIcon.transform.SetParent(imgPanel);
					qualityIcon.transform.localPosition = new Vector2(-12f, 0f);
					qualityIcon.SetActive(true);
				}

				// show number
				Transform numPanel = dataPanel.transform.Find("Number");
				MyUtils.changeText(numPanel, job.targetNumber.ToString());

				// show message
				Transform msgPanel = dataPanel.transform.Find("Message");
				MyUtils.changeText(msgPanel, job.getMessage());

				// remain time
				updateRemainTime(job, block);

				// show customer
				Transform cusPanel = block.transform.Find("Customer Panel");
				Transform field = cusPanel.transform.Find("Field");
				MyUtils.changeText(field, MyUtils.getString("S_OFFEROR"));
				
				Sprite headSprite = Monster.getHeadSpriteByType(job.characterType, job.characterStyle, false, true);
				Transform imagePanel = cusPanel.transform.Find("Picture");
				MyUtils.changeSprite(imagePanel, headSprite);

				// show reward
				Transform rewPanel = block.transform.Find("Reward Panel");
				field = rewPanel.transform.Find("Field");
				MyUtils.changeText(field, MyUtils.getString("S_REWARD_2")+":");

				Transform goldPanel = rewPanel.transform.Find("Gem Number");
				MyUtils.changeText(goldPanel, job.gems.ToString());

				Transform diamondPanel = rewPanel.transform.Find("Gold Number");
				MyUtils.changeText(diamondPanel, job.money.ToString());

				// show progress
				field = progressPanel.transform.Find("Field");
				MyUtils.changeText(field, MyUtils.getString("S_PROGRESS")+":");

				updateProgressBar();

				// button panel
				if (job.isFinished()) {
					MyUtils.enableButton(btnFinish);
				}
				else {
					MyUtils.disableButton(btnFinish);
				}

				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// Splits remainTime, in seconds, into days, hours, minutes and seconds, and shows only the
	/// largest nonzero unit. 90061 is 1 day, 1 hour, 1 minute and 1 second and shows "1d"; 59 shows
	/// "59s".
	/// </summary>
	private void updateRemainTime(Job job, GameObject block) {
		Transform timePanel = block.transform.Find("Remain Time Panel");

		int val = job.remainTime;

		int remainDays = val / (60*60*24);
		val = val - remainDays*(60*60*24);
		int remainHrs = val / (60*60);
		val = val - remainHrs*(60*60);
		int remainMins=  val / 60;
		val = val - remainMins*60;

		string remainTimeString = string.Empty;
		if (remainDays > 0) {
			remainTimeString = remainDays + "d";
		}
		else if (remainHrs > 0) {
			remainTimeString = remainHrs + "h";
		}
		else if (remainMins > 0) {
			remainTimeString = remainMins + "m";
		}
		else {
			remainTimeString = val + "s";
		}

		Transform remainTimeField = timePanel.transform.Find("Remain Time Value");
		MyUtils.changeText(remainTimeField, remainTimeString);
	}

	public void doFinish() {
		GameScene gameScene = GameScene.instance;
		if (gameScene == null) {
			return;
		}

		// The flying gold animation plays money / 100 coins, with a minimum of one: 250 gives 2
		// and 50 gives 1. If finishing fails, the dialog stays open and an alert is shown.
		if (job.finish()) {
			int totalGold = job.money / 100;
			if (totalGold < 1) {
				totalGold = 1;
			}

			scene.playFlyingGoldAnimation (totalGold);
			scene.playFlyingGemAnimation (1);

			hide (AnimationMode.Unknown, true);
			gameScene.updateEventArea();

			SoundManager.play("buy");
			
			MyUtils.delayProcess(1f, delegate() {
				scene.showPlayerInfo();
			});
		}
		else {
			scene.alert("S_ALERT_EVENT_FINISH_FAILED");
			SoundManager.playError();
		}
	}

	public void doAbandon() {
		// The job is removed only after the player confirms.
		scene.confirm("S_CONFIRM_GIVEUP_EVENT", delegate() {
			GameData.instance.removeAcceptedJob(job);

			hide (AnimationMode.Unknown, true);
			if (GameScene.instance != null) {
				GameScene.instance.updateEventArea();
			}
			SoundManager.play("buy");
		});
	}

	/// <summary>
	/// getFinishPercent is treated as a fraction. setRTLeftRight receives 0 and the unfilled share
	/// of the parent's width, so 0.25 of a 200-wide parent gives a second value of 150.
	/// </summary>
	public void updateProgressBar() {
		float val = job.getFinishPercent();

		float wholeWidth = progressBar.transform.parent.GetComponent<RectTransform>().GetWidth();
		float newWidth = wholeWidth * (1-val);
		MyUtils.setRTLeftRight(progressBar, 0f, newWidth);
	}
}
