/*
 * Lets the player paint a design over a tinted T-shirt image and keep it. show tints tshirtImg
 * with the colour stored in GameData. After a 0.4 s delay it snapshots the displayed panel into a
 * 21x21 texture and writes that texture to ScreenShot.png in the user data directory. pickAt
 * samples the snapshot wherever the painted layer is transparent. Changing the colour saves it and
 * retakes the snapshot at once, and hide destroys the texture.
 */
using UnityEngine;
using System.IO;
using CnControls;

public class DrawTshirtDialog : DrawBoardDialog {
	public GameObject tshirtImg;
	Texture2D tshirtTex;

	protected override void initByResolution () {
		Vector2 screenSize = MyUtils.getScreenSize();
		if (screenSize.x > 2500f) {
			float scale = 1.3f;
			Vector2 scalar = new Vector2(scale, scale);
			this.transform.localScale = scalar;
			targetScale = scalar;
		}
	}

	public override bool show() {	
		if (base.show()) {
			Color tshirtColor = GameData.instance.getTshirtColor();
			MyUtils.setColor(tshirtImg, tshirtColor);

			generateTshirtTexture(true);
			return true;
		}
		return false;
	}

	public override bool hide (MyDialog.AnimationMode mode = AnimationMode.Unknown, bool bPlaySoundEffect = true) {
		if (base.hide(mode, bPlaySoundEffect)) {
			if (tshirtTex != null) {
				Destroy(tshirtTex);
				tshirtTex = null;
			}
			return true;
		}
		return false;
	}

	public override void doOkay() {
		if (isActuallyDragging()) return;

		// finish runs before GameScene refreshes the employee T-shirts and the employee list.
		finish();

		if (GameScene.instance != null) {
			GameScene.instance.updateEmployeeTshirt();
			GameScene.instance.updateEmployeeListDialogDisplay();	
		}
	}

	protected override void finish () {
		base.finish();
	}

	public override Vector2 getOutputImageSize () {
		// The output size is 21x21, the same as the snapshot.
		return new Vector2(21, 21);
	}

	public override string getFilePath () {
		return GameManager.getStaticDrawingTshirtFilePath();
	}

	public void doSetTshirtColor() {
		Color setColor = colorIndicator.getColor();
		MyUtils.setColor(tshirtImg, setColor);

		// The colour is saved to GameData so the next show restores it.
		GameData.instance.setTshirtColor(setColor);

		generateTshirtTexture(false);
	}

	protected override void updateDrawingPanelSize (bool bCheck = true) {
		base.updateDrawingPanelSize(bCheck);

		Vector2 targetSize = getDisplaySize();
		tshirtImg.SetSize(targetSize);
	}

	protected override void updateDrawingPanelPos (Vector2 targetPos) {
		base.updateDrawingPanelPos ( targetPos );

		Vector3 panelPos = drawingPanel.transform.position;
		// The T-shirt image follows the panel's world position.
		tshirtImg.transform.position = panelPos;
	}

	protected override void resetDrwaingPanelPos() {
		drawingPanel.transform.localPosition = Vector2.zero;
		tshirtImg.transform.localPosition = Vector2.zero;
	}

	protected override Color pickAt(int x, int y) {
		Color res = base.pickAt(x, y);
		// When the painted pixel is fully transparent, the colour is picked from the T-shirt
		// snapshot.
		if (res.a == 0) {
			res = base.pickAt(x, y, tshirtTex);
		}
		return res;
	}

	void generateTshirtTexture(bool bDelay = false) {
		if (tshirtTex != null) {
			Destroy(tshirtTex);
			tshirtTex = null;
		}

		string path = GameData.getUserDataDirPath();
		DirectoryInfo dirInfo = new DirectoryInfo(path);
		// The user data directory is created if it is missing, so the later WriteAllBytes has a
		// folder to write into.
		if (dirInfo != null && !dirInfo.Exists) {
			dirInfo.Create();
		}

		float delay = bDelay ? 0.4f : 0;
		MyUtils.delayProcess (delay, () => {
			// Generate image from panel
			generateDisplayPanelTexture ((Texture2D tex) => {
				tshirtTex = MyUtils.resizeTexture(tex, 21, 21);
				Destroy(tex);

				// Each new snapshot overwrites ScreenShot.png with the 21x21 PNG.
				byte[] ssBytes = tshirtTex.EncodeToPNG();
				string tshirtFilePath = GameData.getUserDataDirPath() + "/ScreenShot.png";
				File.WriteAllBytes(tshirtFilePath, ssBytes);
			});
		});
	}
}
