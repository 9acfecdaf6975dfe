/*
 * Lets the player paint a custom picture over a monster's or an employee's head and body sprites,
 * pick a face style, and keep or upload the result. Each show overload sets one of monster or
 * employee and clears the other, and most later methods branch on which one is set. After the
 * dialog appears, generateMonsterTexture takes a 64x64 snapshot of the displayed panel. pickAt
 * samples that snapshot wherever the painted layer is transparent, and hide destroys it. doOkay
 * writes the chosen style back, then finish records whether an image exists, and then the
 * GameScene views are refreshed.
 */
using UnityEngine;
using LitJson;

public class DrawMonsterDialog : DrawBoardDialog
{
	public GameObject head;
	public GameObject body;
	public GameObject[] faceIndexBtns;
	public GameObject btnUpload;
	public GameObject btnSwitchDisplay;

	/// <summary>
	/// Exactly one of monster and employee is non-null while the dialog is shown, and the show
	/// overloads clear the other.
	/// </summary>
	Monster monster;
	Employee employee;
	/// <summary>
	/// A value of 0 hides the original head and body (see updateButtons), while a value of 1 or
	/// more selects faceIndexBtns[value-1].
	/// </summary>
	int selectedFaceIdx;
	GameObject selectedFaceButton;
	/// <summary>
	/// This dialog owns the snapshot and destroys it on hide or before it takes a new one.
	/// </summary>
	Texture2D monsterTex;

	protected override void initByResolution () {
		Vector2 screenSize = MyUtils.getScreenSize();
		// Only screens wider than 2500 px get a 1.3x scale, and targetScale is set along with
		// localScale so the two agree.
		if (screenSize.x > 2500f) {
			float scale = 1.3f;
			Vector2 scalar = new Vector2(scale, scale);
			this.transform.localScale = scalar;
			targetScale = scalar;
		}
	}

	public override bool show() {
		// The parameterless show is refused, so callers must pass a Monster or an Employee.
		logWarning("this function should not be called!");
		return false;
	}

	public bool show(Monster aMonster) {
		monster = aMonster;
		employee = null;

		int monsterStyle = monster.style;
		// The face index is applied before base.show, so the head and body sprites are already in
		// place when the panel opens.
		updateSelectedFaceIndex(monsterStyle);

		if (base.show()) {
			btnUpload.SetActive(true);

			// bHasImage comes from the base dialog, and upload is only enabled when a saved image
			// already exists.
			if (bHasImage) {
				enableUploadButton();
			} else {
				disableUploadButton();
			}

			// Passing true waits 0.4 s before taking the snapshot.
			generateMonsterTexture(true);

			updateSwtichDisplayButtonImage();

			updateButtons();
			return true;
		}
		return false;
	}

	public bool show(Employee aEmployee) {
		employee = aEmployee;
		monster = null;

		int styleIndex = employee.style;
		updateSelectedFaceIndex(styleIndex);

		if (base.show()) {
			// Upload is offered only for monsters, and doUploadToServer also refuses when monster
			// is null.
			btnUpload.SetActive(false);
			generateMonsterTexture(true);
			return true;
		}
		return false;
	}

	public override bool hide (MyDialog.AnimationMode mode = AnimationMode.Unknown, bool bPlaySoundEffect = true) {
		if (base.hide(mode, bPlaySoundEffect)) {
			if (monsterTex != null) {
				Destroy(monsterTex);
				monsterTex = null;
			}
			return true;
		}
		return false;
	}

	protected override void drawAt(int x, int y) {
		base.drawAt(x, y);


		// After any stroke, upload stays disabled, because only show re-enables it.
		disableUploadButton ();
	}

	protected override Color pickAt(int x, int y) {
		Color res = base.pickAt(x, y);
		// When the painted pixel is fully transparent, the colour is picked from the head and body
		// snapshot instead.
		if (res.a == 0) {
			res = base.pickAt(x, y, monsterTex);
		}
		return res;
	}

	public override void doClear() {
		// Clearing is ignored while a drag is in progress.
		if (isActuallyDragging()) return;

		base.doClear();

		disableUploadButton();
	}

	public override void doPickColor() {
		base.doPickColor();
	}

	void disableUploadButton() {
		MyUtils.disableButton(btnUpload, false, "Image");

		Transform imageTrans = btnUpload.transform.Find("Image");
		MyUtils.setOpacity(imageTrans.gameObject, ANIM_DURATION_SLIDE);
	}

	void enableUploadButton() {
		MyUtils.enableButton(btnUpload, false, "Image");

		Transform imageTrans = btnUpload.transform.Find("Image");
		MyUtils.setOpacity(imageTrans.gameObject, 1);
	}

	public override void doOkay() {
		if (isActuallyDragging()) return;

		if (monster != null) {
			monster.style = selectedFaceIdx;
			// A custom image replaces any custom model, so custModelName is cleared here.
			monster.custModelName = null; // Disable cust model when customize image
		} else if (employee != null) {
			employee.style = selectedFaceIdx;
		}

		// finish runs before the refresh, so hasCustImage is already set when GameScene redraws.
		finish();

		if (GameScene.instance != null) {
			if (monster != null) {
				GameScene.instance.updatePresentMonster(monster);
				bool bIsVisible = GameScene.instance.monsterListDlg.isVisible();
				GameScene.instance.updateMonsterListDialogDisplay(bIsVisible);

			} else if (employee != null) {
				GameScene.instance.updateDrawingEmployee(employee);
				GameScene.instance.updateEmployeeListDialogDisplay();
				GameScene.instance.employeeInfoDlg.updatePictrue();
			}
		}
	}

	protected override void finish () {
		base.finish();

		if (monster != null) {
			monster.hasCustImage = bHasImage;
		} else if (employee != null) {
			employee.hasCustImage = bHasImage;
		}

	}

	public void doSelectFaceIndex() {
		GameObject guiGo = MyUtils.getSelectedGUI();
		MyCustValue custVal = guiGo.GetComponent<MyCustValue>();
		// The face index is read from num1 of the MyCustValue on the button that was pressed.
		int idx = custVal.num1;
		updateSelectedFaceIndex(idx);

		disableUploadButton();

		// Reset drawing panel env
		resetDrwaingPanelSize();
		// The panel is reset to its default size and position before the immediate, undelayed
		// snapshot.
		resetDrwaingPanelPos();

		generateMonsterTexture(false);
	}

	void updateSelectedFaceIndex(int index) {
		selectedFaceIdx = index;
		// For example, index 3 highlights faceIndexBtns[2], while index 0 keeps the first button
		// highlighted.
		if (index > 0) {
			selectedFaceButton = faceIndexBtns[index-1];
		} else {
			selectedFaceButton = faceIndexBtns[0];
		}

		foreach(GameObject go in faceIndexBtns) {
			Transform border = go.transform.Find("Border");
			border.gameObject.SetActive(go == selectedFaceButton);
		}

		// Index 0 means hidden rather than a sprite, so the head sprite falls back to style 1.
		int headIdx = (index>0) ? index : 1;
		if (monster != null) {
			MyUtils.changeSprite(head, Monster.getHeadSpriteByType(monster.type, headIdx, false, true));
			MyUtils.changeSprite(body, Monster.getBodySpriteByType(monster.type, false));
		} else if (employee != null) {
			MyUtils.changeSprite(head, Monster.getHeadSpriteByType(Monster.Type.Employee, headIdx, false, true));
			MyUtils.changeSprite(body, Monster.getBodySpriteByType(Monster.Type.Employee, false));
		}
	}

	public override Vector2 getOutputImageSize () {
		// The output size is 64x64, the same as the snapshot made in generateMonsterTexture.
		return new Vector2(64, 64);
	}

	public override string getFilePath () {
		if (monster != null) {
			return monster.getCustImageFilePath();
		} else if (employee != null) {
			return employee.getCustImageFilePath();
		}

		return null;
	}

	protected override void updateDrawingPanelSize (bool bCheck = true) {
		base.updateDrawingPanelSize(bCheck);

		Vector2 targetSize = getDisplaySize();
		head.SetSize(targetSize);
		body.SetSize(targetSize);
	}

	protected override void updateDrawingPanelPos (Vector2 targetPos) {
		base.updateDrawingPanelPos ( targetPos );

		// The head and body follow the panel's world position, so the sprites stay under the
		// drawing when it moves.
		Vector3 panelPos = drawingPanel.transform.position;
		head.transform.position = panelPos;
		body.transform.position = panelPos;
	}

	protected override void resetDrwaingPanelPos() {
		drawingPanel.transform.localPosition = Vector2.zero;
		head.transform.localPosition = Vector2.zero;
		body.transform.localPosition = Vector2.zero;
	}

	public void doUploadToServer() {
		if (monster != null) {
			// The upload starts only after the player confirms.
			scene.confirm("S_CONFIRM_UPLOAD_CUST_IMAGE", confirmedUpload);
		} else {
			logWarning("monster is null!");
		}
	}

	void confirmedUpload() {
		string uid = UserPref.getUserId();
		if (uid != null) {
			scene.showLoadingAnim();
			scene.showMask();
			// The mask and loading animation stay up until the callback, and both are removed
			// before the result alert appears.
			Singleton<ConnManager>.Instance.uploadCustImageMonster(uid, monster, (result, respCode, data) => {
				scene.hideLoadingAnim();
				scene.hideMask();

				if (result) {
					scene.alert("S_ALERT_UPLOAD_SUCCESSFULLY");
					SoundManager.play("okay");
				} else {
					scene.alert("S_ALERT_UPLOAD_FAILED");
					SoundManager.playError();
				}
			});
		} else {
			scene.alert("S_ALERT_CANNOT_ACCESS_UID");
			SoundManager.playError();
		}
	}

	void generateMonsterTexture(bool bDelay = false) {
		if (monsterTex != null) {
			Destroy(monsterTex);
			monsterTex = null;
		}

		float delay = bDelay ? 0.4f : 0;
		MyUtils.delayProcess (delay, () => {
			// Generate image from panel
			generateDisplayPanelTexture ((Texture2D tex) => {
				// The full-size capture is destroyed after resizing, and only the 64x64 copy is
				// kept.
				monsterTex = MyUtils.resizeTexture(tex, 64, 64);
				Destroy(tex);
			});
		});
	}

	public void doSwitchHideOrgSprite() {
		// This toggles the sprites: a non-zero index becomes 0 to hide them, and 0 is restored
		// from the highlighted button's num1, or set to 1 if no button is highlighted.
		if (selectedFaceIdx > 0) {
			selectedFaceIdx = 0;
		} else if (selectedFaceButton != null) {
			MyCustValue custVal = selectedFaceButton.GetComponent<MyCustValue>();
			selectedFaceIdx = custVal.num1;
		} else {
			selectedFaceIdx = 1;
		} 

		updateButtons();
	}

	void updateButtons() {
		// Below index 1 the sprites and face buttons are hidden and the switch icon turns dark
		// gray.
		bool show = selectedFaceIdx > 0;
		Color color = show ? MyColor.white : MyColor.darkgray;
		Transform switchImageTrans = btnSwitchDisplay.transform.Find("Image");
		MyUtils.setColor(switchImageTrans.gameObject, color);

		head.SetActive(show);
		body.SetActive(show);
		foreach(GameObject go in faceIndexBtns) {
			go.SetActive(show);
		}
	}

	void updateSwtichDisplayButtonImage() {
		Transform imageTrans = btnSwitchDisplay.transform.Find("Image");
		// This reads monster.type and is only called from show(Monster).
		Sprite imgSprite = Monster.getHeadSpriteByType(monster.type, 1, false, true);
		MyUtils.changeSprite(imageTrans, imgSprite);
	}
}
