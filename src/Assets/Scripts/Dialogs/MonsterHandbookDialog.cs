/*
 * Shows one creature's picture, name, class and description. A type not yet unlocked in GameData
 * appears as a black silhouette with "???" as its name and a locked message, while its class name
 * is shown either way.
 */
using UnityEngine;

/// <summary>
/// 怪物圖鑑: the picture and the description of one kind of creature
/// </summary>
public class MonsterHandbookDialog : MyDialog {
	public GameObject imagePanel;
	public GameObject lblName;
	public GameObject lblClass;
	public GameObject lblDesc;

	Monster dataobj;
	GameScene gameScene;

	public bool show(Monster m, GameScene aScene) {
		// A null monster is refused before the dialog opens, because updateDisplay reads dataobj.
		if (m == null) {
			logWarning("monster data is null!");
			return false;
		}
		if (base.show(AnimationMode.Slide, true)) {
			dataobj = m;
			gameScene = aScene;
			updateDisplay();
			return true;
		}
		return false;
	}

	public void updateDisplay() {
		MyUtils.changeText(lblTitle, MyUtils.getString("S_MONSTER_LIST_DLG_TITLE_HANDBOOK"));

		bool bUnlocked = GameData.instance.isUnlockedCreatureType(dataobj.type);
		MyUtils.removeAllChildren(imagePanel);
		// The image is sized to the height of the panel.
		GameObject img = dataobj.createImageObj(MyUtils.getBoundarySize(imagePanel).y);
		img.transform.SetParent(imagePanel.transform);
		img.transform.localPosition = Vector2.zero;
		img.transform.localScale = Vector2.one;
		if (!bUnlocked) {
			MyUtils.setColor(img, Color.black); // a silhouette until it is met
		}

		MyUtils.changeText(lblName, bUnlocked ? dataobj.name : "???");
		MyUtils.changeText(lblClass, Monster.getClassName(dataobj.type));
		// Description keys use the numeric value of the type, such as S_MONSTER_DESC_12.
		string desc = bUnlocked ? MyUtils.getString("S_MONSTER_DESC_" + (int)dataobj.type) : MyUtils.getString("S_HANDBOOK_LOCKED");
		MyUtils.changeText(lblDesc, desc);
	}
}
