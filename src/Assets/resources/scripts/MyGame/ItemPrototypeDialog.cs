/*
 * Shows one craftable item in craft mode, with a build-count slider, a 0 to 3 star familiarity
 * rating and the materials needed for the chosen count, and starts the build. The chosen count is
 * kept on the ItemMakerSprite that the game scene returns for the item's kind, not in this dialog.
 * show reads it to set the slider and the material blocks, onChangeBuildNumber writes it back, and
 * doBuild copies it into the maker's remaining build number. A familiarity description panel is
 * toggled by doViewFamiliarity and hides itself after three seconds through a coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class ItemPrototypeDialog : ItemInfoDialog {
	//properties
	public GameObject btnBuild;
	public GameObject prototypePanel;
	public GameObject lblFamiliarity;
	public GameObject materialsPanel;
	public GameObject materialBlockTemplate;
	public Slider numberSlider;
	public GameObject lblBuildNumber;
	public MyDialog familiarityDescPanel;

	//member variables
	private IEnumerator autoHideDlgCoroutine;
	
	//---------- user define functions section -----------

	protected override void Awake() {
		base.Awake ();

		MyUtils.setOpacity (materialsPanel, 0f);
	}

	public bool show(MyScene aScene, Item it) {
		// The description panel and the block template are hidden on every open. Blocks are cloned
		// from the template and switched on one by one.
		familiarityDescPanel.gameObject.SetActive (false);
		materialBlockTemplate.SetActive (false);

		if (base.show(aScene, it, Mode.Craft)) {
			Vector2 delta = Vector2.zero;
			Vector2 size = Vector2.zero;

			RectTransform rt;

			ItemMakerSprite iMakerSprite = GameScene.instance.getItemMakerSpriteByItemKind(
				item.kind);
			if (Tutorial.isFinishedBasic()) {
				// The slider position is (count - 1) / 29, so a count of 1 sets 0 and a count of
				// 30 sets 1. This is the inverse of the mapping in onChangeBuildNumber.
				int lastBuildNumber = iMakerSprite.getLastBuildNumber();
				float sliderVal = (lastBuildNumber - 1) / 29f;
				numberSlider.value = sliderVal;
				MyUtils.changeText(lblBuildNumber, lastBuildNumber.ToString());
				
				numberSlider.gameObject.SetActive(true);
				lblBuildNumber.SetActive(true);
			}
			else {
				numberSlider.gameObject.SetActive(false);
				lblBuildNumber.SetActive(false);
			}

			GameObject field = prototypePanel.transform.Find ("Familiarity Field").gameObject;
			MyUtils.changeText (field, MyUtils.getString ("S_PROTOTYPE_FAMILIAR") + ":");

			float actualWidth = MyUtils.getActualWidth(field);

			GameObject panel = prototypePanel.transform.Find ("Familiarity Panel").gameObject;
			MyUtils.setOpacity(panel, 0f);

			// The star panel starts 20 units to the right of the label's rendered width.
			delta = panel.transform.localPosition;
			delta.x = actualWidth + 20f;
			panel.transform.localPosition = delta;
			

			int type = Item.getType(item);
			int val = GameData.instance.getPrototypeFamiliar(item.kind, type, item.level);
			// Stars 1 to val have their material reset and the rest go through fillColor. With val
			// 2, icons 1 and 2 are full and icon 3 is not.
			for (int i = 0; i < 3; i++) {
				Transform imgStar = panel.transform.Find("Icon " + (i+1));
				bool bFullStar = i < val;

				if (bFullStar) {
					MyUtils.resetMaterial(imgStar.gameObject);
				}
				else {
					MyUtils.fillColor(imgStar.gameObject);
				}
			}
			
			delta = lblFamiliarity.transform.localPosition;
			// The familiarity text is placed after the label, its 20-unit gap, the width of the
			// star panel and a further 10 units.
			delta.x = actualWidth + 20f + MyUtils.getBoundarySize(panel).x + 10f;
			lblFamiliarity.transform.localPosition = delta;

			string familiarityText = getFamiliarityText(val);
			GameObject lblFamiliarityText = lblFamiliarity.transform.Find ("Text").gameObject;
			MyUtils.changeText(lblFamiliarityText, "(" + familiarityText + ")");
			
			Color color = getFamiliarityColor(val);
			MyUtils.setColor(lblFamiliarityText, color);
			
			
			field = prototypePanel.transform.Find ("Materials Field").gameObject;
			MyUtils.changeText (field, MyUtils.getString ("S_MATERIALS") + ":");

			actualWidth = MyUtils.getActualWidth(field);
			// The materials label width is capped at 160. The panel then starts 20 units after it
			// and is widened to fill the prototype panel's width, less that offset and 5 more
			// units.
			float maxWidth = 160f;
			if (actualWidth > maxWidth) {
				actualWidth = maxWidth;
			}
			delta = materialsPanel.transform.localPosition;
			delta.x = actualWidth + 20f;
			materialsPanel.transform.localPosition = delta;

			size = MyUtils.getBoundarySize(materialsPanel);
			size.x = MyUtils.getBoundarySize(prototypePanel).x - delta.x - 5f;
			rt = materialsPanel.GetComponent<RectTransform>();
			rt.SetSize(size);

			// Material amounts use the saved build count even when the slider is hidden during the
			// basic tutorial.
			showMaterialBlocks(iMakerSprite.getLastBuildNumber());
			return true;
		}
		else {
			return false;
		}

	}

	/// <summary>
	/// Rebuilds one block per material type, each showing the per-item need times amount and the
	/// player's stock. Blocks run left to right with a stride of block width plus 7. The first
	/// block that would cross the panel width sets wholeNum, and it and every later block go to
	/// column num % wholeNum, row num / wholeNum, 45 units per row. With a 200-wide panel and
	/// 60-wide blocks the stride is 67, blocks 0 to 2 fit, and block 3 lands at x 0, y -45.
	/// </summary>
	private void showMaterialBlocks(int amount = 1) {
		MyUtils.removeAllChildren(materialsPanel);

		float maxWidth = MyUtils.getBoundarySize(materialsPanel).x;

		Dictionary<ItemMaterial.Type, int> materials = item.getMaterials();
		if (materials != null) {
			int num = 0;
			int wholeNum = 0;
			foreach (ItemMaterial.Type matType in materials.Keys) {
				GameObject block = (GameObject)Instantiate(materialBlockTemplate);
				block.transform.SetParent(materialsPanel.transform);
				block.name = "Material Block";
				MyUtils.setOpacity(block, 0f); // to prevent from blink when animation
				RectTransform rt = block.GetComponent<RectTransform>();
				block.transform.localScale = new Vector2(1f, 1f);
				block.SetActive(true);

				float blockWidth = MyUtils.getBoundarySize(block).x;
				float delta = 7f;
				float startX = num * (rt.sizeDelta.x+delta);
				float startY = 0f;
				if (startX+blockWidth > maxWidth) {
					if (wholeNum == 0) {
						wholeNum = num;
					}
					startX = num % wholeNum * (rt.sizeDelta.x+delta);
					startY -= (num / wholeNum) * 45;
				}
				rt.localPosition = new Vector2(startX, startY);

				string spriteName = ItemMaterial.getSpriteFilenameByType(matType);

				Sprite sprite = MyUtils.getSpriteFromSheet(spriteName, "main_atlas");
				GameObject obj = block.transform.Find("Icon").gameObject;
				MyUtils.changeSprite(obj, sprite);

				obj = block.transform.Find("Number").gameObject;
				int matNum = materials[matType] * amount;
				MyUtils.changeText(obj, matNum.ToString());

				obj = block.transform.Find("TotalNum").gameObject;
				int num2 = GameData.instance.getMaterialNumber(matType);
				MyUtils.changeText(obj, num2.ToString());
				
				num++;
			}
		}
		else {
			MyUtils.logWarning("cannot get the materials data!");
		}
	}

	/// <summary>
	/// Maps familiarity 0 to 3 to its rank string; any other value returns null.
	/// </summary>
	private string getFamiliarityText(int familiarity) {
		string ret = null;

		switch (familiarity) {
		case 0:
			ret = MyUtils.getString("S_PROTOTYPE_FAMILIAR_NONE");
			break;
		case 1:
			ret = MyUtils.getString("S_PROTOTYPE_FAMILIAR_ROOKIE");
			break;
		case 2:
			ret = MyUtils.getString("S_PROTOTYPE_FAMILIAR_ADVANCED");
			break;
		case 3:
			ret = MyUtils.getString("S_PROTOTYPE_FAMILIAR_EXPERT");
			break;
		}

		return ret;
	}

	/// <summary>
	/// Uses the same 0 to 3 scale as the text: gray, yellow, green, then a custom RGB color. Any
	/// other value stays transparent.
	/// </summary>
	private Color getFamiliarityColor(int familiarity) {
		Color ret = MyColor.transparent;

		switch (familiarity) {
		case 0:
			ret = MyColor.gray;
			break;
		case 1:
			ret = MyColor.yellow;
			break;
		case 2:
			ret = MyColor.green;
			break;
		case 3:
			ret = new Color32(36, 219, 255, 255);
			break;
		}

		return ret;
	}

	public void doBuild() {
		GameScene gameScene = GameScene.instance;
		if (gameScene == null) {
			MyUtils.logWarning("cannot find gameScene variable!!!!!!!!!!!");
			return;
		}

		if (gameScene.bTutorialEnabled) {
			gameScene.clearIndicators();
		}

		ItemMakerSprite iMakerSprite = gameScene.getItemMakerSpriteByItemKind(item.kind);
		// The chosen count becomes the maker's remaining build number before the employee is told
		// to start making the item.
		iMakerSprite.dataobj.remainBuildNumber = iMakerSprite.getLastBuildNumber();

		Player player = scene.getPlayer();
		player.employee.readyToMakeItem(item);

		gameScene.hideItemMakerDlg();

		SoundManager.play("make_item");
	}

	public void doViewFamiliarity() {
		// Works as a toggle. Hiding stops the pending auto-hide coroutine so it cannot fire later,
		// and showing starts a new one.
		if (familiarityDescPanel.isVisible()) {
			if (autoHideDlgCoroutine != null) {
				StopCoroutine(autoHideDlgCoroutine);
				autoHideDlgCoroutine = null;
			}
			familiarityDescPanel.hide();
		}
		else {
			familiarityDescPanel.gameObject.SetActive(true);

			GameObject text = familiarityDescPanel.transform.Find ("Text").gameObject;
			int type = Item.getType(item);
			int level = GameData.instance.getPrototypeFamiliar(item.kind, type, item.level);
			// Each familiarity level is worth 10 percent in the description; level 2 gives 20.
			int percent = 10*level;
			string textStr = MyUtils.getString("S_PROTOTYPE_FAMILIAR_DESC", percent);
			MyUtils.changeText(text, textStr);
			
			float width = MyUtils.getActualWidth(text);
			float lineOffset = 40f;
			float yOffset = 0f;
			// Text wider than 500 is capped at 500. The panel is then doubled in height to 80 and
			// moved 20 units lower, which leaves room for a second line.
			if (width > 500f) {
				width = 500f;
				lineOffset = 80f;
				yOffset = -20f;
			}
			
			familiarityDescPanel.SetSize(new Vector2(width+20f, lineOffset));
			float dlgWidth = familiarityDescPanel.GetWidth();
			GameObject anchor = familiarityDescPanel.transform.Find("Anchor").gameObject;
			Vector3 pos = anchor.transform.localPosition;
			pos.x = 40f;
			anchor.transform.localPosition = pos;
			
			Vector3 pos2 = lblFamiliarity.transform.position;
			
			// The panel is placed in world space just below and to the left of the familiarity
			// label.
			familiarityDescPanel.transform.position = new Vector2(pos2.x - 50f, pos2.y - 65f + yOffset);
			
			familiarityDescPanel.show(AnimationMode.Slide);
			
			autoHideDlgCoroutine = hideFamiliarity(3f);
			StartCoroutine(autoHideDlgCoroutine);
		}
	}

	public IEnumerator hideFamiliarity (float delay = 0f) {
		yield return new WaitForSeconds(delay);
		
		familiarityDescPanel.hide();
	}

	/// <summary>
	/// Maps the slider to a count with 1 + round(value × 29), so 0 gives 1 and 1 gives 30. The
	/// count is stored and the materials redrawn only when it differs from the saved one.
	/// </summary>
	public void onChangeBuildNumber() {
		float val = numberSlider.value;
		
		if (GameData.instance != null) {
			ItemMakerSprite iMakerSprite = GameScene.instance.getItemMakerSpriteByItemKind(
				item.kind);
			int num = 1+Mathf.RoundToInt(val * 29f);
			if (iMakerSprite.getLastBuildNumber() != num) {
				iMakerSprite.setLastBuildNumber(num);
				
				MyUtils.changeText(lblBuildNumber, num.ToString());
				
				showMaterialBlocks(num);
			}
		}
	}
}
