/*
 * Spawns a collectable recipe pickup. When it is collected in an adventure scene, it shows an
 * unlock alert for the matching item prototype and counts the recipe as picked.
 */
using UnityEngine;

public class RecipeObject : CollectableObject
{
    private Recipe dataobj;

    public static RecipeObject getInstance(Item.Kind kind, int type, int level) 
    {
        // Loads Prefabs/recipe and attaches a Recipe built from kind, type and level. It returns
        // null with a warning if the prefab cannot be loaded.
        GameObject prefab = Resources.Load("Prefabs/recipe", typeof(GameObject)) as GameObject;
        if (prefab != null) {
            GameObject obj = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
            RecipeObject ret = obj.GetComponent<RecipeObject>();
            ret.dataobj = Recipe.getInstance(kind, type, level);
            return ret;
        }
        MyUtils.logWarning("cannot load prefab");
        return null;
    }

    protected override void OnCollect(GameObject collector)
    {
        // itemType is cast to the Type enum of the matching kind. For any other kind, words stays
        // null and nothing is shown or counted. The count is also skipped when there is no
        // adventure scene.
        string words = null;
        string filename = null;
        if (dataobj.itemKind == Item.Kind.Weapon) {
            words = MyUtils.getString("S_ALERT_UNLOCK_WEAPON_PROTOTYPE");
            filename = Weapon.getSpriteFilenameByTypeAndLevel(
                (Weapon.Type)dataobj.itemType, dataobj.itemLevel);
        }
        else if (dataobj.itemKind == Item.Kind.Armor) {
            words = MyUtils.getString("S_ALERT_UNLOCK_ARMOR_PROTOTYPE");
            filename = Armor.getSpriteFilenameByTypeAndLevel(
                (Armor.Type)dataobj.itemType, dataobj.itemLevel);
        }
        else if (dataobj.itemKind == Item.Kind.Potion) {
            words = MyUtils.getString("S_ALERT_UNLOCK_POTION_PROTOTYPE");
            filename = Potion.getSpriteFilenameByTypeAndLevel(
                (Potion.Type)dataobj.itemType, dataobj.itemLevel);
        }
        if (words != null && adventureScene != null) {
            adventureScene.showUnlockedItemPrototype(words, filename);
            GameData.instance.increasePickedRecipe(dataobj);
        }
    }
}
