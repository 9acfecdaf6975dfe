/*
 * Runs the loading screen: music stops, a platform delay passes, then a 2D light grows from radius
 * 0 to 15 over 0.7 seconds. Two seconds after the delay, it shows the language dialog if no
 * language is saved, otherwise loads MainScene.
 */
using UnityEngine;
using System;

public class LoadingScene : MyScene {

	private const int CLOUD_TYPES = 6;
	private const float DURATION = 0.7f;

	public GameObject ligthObj;

	private float elapsedTime = 0f;

	private float beginDelay = 0f;

	public MyDialog languageDlg;

	protected override void Awake() {
		base.Awake();
		// Keeps one static instance; a later copy destroys its own GameObject.
		if (instance == null) {
			instance = this;
		} else if (instance != this) {
			Destroy(gameObject);
		}

		SoundManager.stopBGM();
		Singleton<SoundManager>.Instance.clearCurrBgmName();
		// iOS waits 4 seconds, Android 2, other platforms none.
		if (MyUtils.isIOS()) {
			beginDelay = 4f;
		} else if (MyUtils.isAndroid()) {
			beginDelay = 2f;
		}

		if (languageDlg != null) {
			setupDialog(languageDlg);
		}

		UserPref.setDeveloperMode(false);
	}

	public new static LoadingScene instance = null;

	protected override void Start() {
		base.Start();

		MyUtils.delayProcess(beginDelay, () => {
			SoundManager.play("light", 0f, false);
		});

		DynamicLight2D.DynamicLight dlight = ligthObj.GetComponent<DynamicLight2D.DynamicLight>();
		Vector3 lightPos = ligthObj.transform.position;
		if (!GameManager.isResolutionForPC()) {
			lightPos.x = -(worldSize.x / 2f + 0.5f);
		}
		ligthObj.transform.position = lightPos;
		dlight.LightRadius = 0f;

		string lang = UserPref.getLanguageCode();

		// On Android this fires at 4 seconds, after the light is at full radius.
		float dd = beginDelay + 2f;
		MyUtils.delayProcess(dd, () => {
			if (String.IsNullOrEmpty(lang)) {
				languageDlg.show(MyDialog.AnimationMode.Slide, true);
			} else {
				goNextScene();
			}
		});
	}

	protected override void Update() {
		base.Update();

		float dt = Time.deltaTime;
		elapsedTime += dt;

		if (elapsedTime > beginDelay) {
			// With beginDelay 2 and elapsedTime 2.35, ed is 0.5, radius 7.5; from 2.7 seconds it
			// holds at 15.
			float ed = (elapsedTime - beginDelay) / DURATION;
			if (ed > 1f) ed = 1f;
			DynamicLight2D.DynamicLight dlight = ligthObj.GetComponent<DynamicLight2D.DynamicLight>();
			dlight.LightRadius = 15f * ed;
		}
	}

	public void goNextScene() {
		Singleton<GameManager>.Instance.changeScene("MainScene", false);
	}

	protected override void testing() {
		base.testing();
	}

	private static MyUtils.MyCallback cif = null;
}
