/*
 * A fixed-content variant of Chest. getInstance builds it from its own prefab. initContent fills
 * it with set amounts instead of rolling them by quality, and getOpenPos moves the opening spot
 * further to the side.
 */
using UnityEngine;
using UnityEngine.UI;
using PathologicalGames;
using DG.Tweening;


public class Carriage : Chest {

	public Carriage() {

	}


	#region -------------- static functions ------------
	/// <summary>
	/// Unlike Chest.getInstance, this sets no quality and loads no sprite or animator, so the
	/// prefab's own look stays.
	/// </summary>
	public static Carriage getInstance(MyScene aScene) {

        GameObject prefab = Resources.Load("Prefabs/Carriage", typeof(GameObject)) as GameObject;
        if(prefab != null) {
            GameObject sprObj = GameObject.Instantiate(prefab);
            sprObj.name = "Carriage";
            Carriage spr = (Carriage)sprObj.GetComponent<Carriage>();
            spr.advScene = AdventureScene.instance;
            spr.scene = aScene;
            return spr;
        }
        return null;
		
	}
	#endregion
	




	/// <summary>
	/// This override is empty and does not call the base, so clicking a carriage does nothing.
	/// </summary>
	override protected void OnMouseUpAsButton() {

	}

	override public void initContent() {
		
		int wood = 25;
		int ore = 25;
		int herb = 25; 

		generateWoods(wood, true);
		generateOres(ore, true);
		generateHerbs(herb, true);
		generateRecipe();
		generateGolds(4, true);
		genrateItem(Item.getRandomQuality());
		setupContents();

        this.contentJumpPower = 2.5f;
	}

    public override Vector2 getOpenPos(bool bFromLeft)
    {
        Vector2 pos = base.getOpenPos(bFromLeft);
        float factor = 1f;
        // Pushes the position one unit further out on the opening side: from the left, x drops by
        // 1; from the right, x rises by 1.
        pos.x += bFromLeft ? -factor : factor;
        return pos;
    }
}
