/*
 * Pops up a card with the picture, name and description of one material type, placed near a
 * reference screen point and shifted to stay inside the screen.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MaterialInfoDialog : MyDialog {
	public GameObject picture;
	public GameObject lblDesc;
	
	private ItemMaterial.Type matType;

	public MaterialInfoDialog() {
	}

    protected override void Awake() {
	    base.Awake();
	}

    public bool show(ItemMaterial.Type aMatType, Vector2 refPos) {
        this.matType = aMatType;
        if(base.show(AnimationMode.Slide, true) == false) {
            return false;
        }

        Sprite sprite = ItemMaterial.getSpriteByType(aMatType);
        // The current picture is kept when the type has no sprite.
        if(sprite != null) {
            MyUtils.changeSprite(this.picture, sprite);
        }

        string title = ItemMaterial.getNameByType(aMatType);
        MyUtils.changeText(this.lblTitle, title);

        string content = ItemMaterial.getDescByType(aMatType);
        MyUtils.changeText(this.lblDesc, content);

        const float OFFSET_Y = 80;
        Vector2 dlgSize = MyUtils.getBoundarySize(this);
        Vector2 screenSize = MyUtils.getScreenSize();
        Vector2 pos = refPos;
        // Clamps the right edge: with a 1080-wide screen, a 400-wide dialog and x = 900, x becomes
        // 1080 - 400 - 10 = 670.
        if(pos.x + dlgSize.x > screenSize.x) {
            pos.x = screenSize.x - dlgSize.x - 10;
        }
        // The card goes 80 units below the point when that leaves at least the dialog's height
        // below it; otherwise it moves up by its own height. For example, with a 300-high dialog,
        // y = 500 becomes 420, while y = 200 becomes 500.
        if(pos.y - OFFSET_Y > dlgSize.y) {
            pos.y = pos.y - OFFSET_Y;
        }
        else {
            pos.y = pos.y + dlgSize.y;
        }
        this.transform.position = pos;
        
        return true;
    }
}
