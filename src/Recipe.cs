/*
 * A learnable recipe naming an item kind, a numeric type within that kind, and a level. process
 * casts the type to the matching Weapon, Armor or Potion enum, has GameData learn that prototype,
 * and then asks it to check prototype achievements. toJSON and parseJSON store the three fields as
 * integers.
 */
using System;
using LitJson;

public class Recipe : MyJsonObject
{
    public Item.Kind itemKind;
    /// <summary>
    /// Read as Weapon.Type, Armor.Type or Potion.Type depending on itemKind.
    /// </summary>
    public int itemType;
    public int itemLevel;

    public Recipe()
    {
    }
    
    public static Recipe getInstance(Item.Kind kind, int aItemType, int aItemLevel)
    {
        Recipe recipe = new Recipe();
        recipe.itemKind = kind;
        recipe.itemType = aItemType;
        recipe.itemLevel = aItemLevel;
        return recipe;
    }
    
    
    public void process()
    {
        if (this.itemKind == Item.Kind.Weapon) {
            
            GameData.instance.learnWeaponPrototype((Weapon.Type)itemType, this.itemLevel);
            MyUtils.log("has learn a weapon prototype: "+(Weapon.Type)itemType+", level: "+this.itemLevel);
            
        } else if (this.itemKind == Item.Kind.Armor) {
            
            GameData.instance.learnArmorPrototype((Armor.Type)itemType, this.itemLevel);
            MyUtils.log("has learn a armor prototype: "+(Armor.Type)itemType+", level: "+this.itemLevel);
            
        } else if (this.itemKind == Item.Kind.Potion) {
            
            GameData.instance.learnPotionPrototype((Potion.Type)itemType, this.itemLevel);
            MyUtils.log("has learn a potion prototype: "+(Potion.Type)itemType+", level: "+this.itemLevel);
        }
        
        // Runs for every kind, including one that learned nothing above.
        GameData.instance.checkPrototypeAchievements();
    }


    // --------------------------------------- toJSON -------------------------------------------

    public override JsonData toJSON()
    {
        JsonData obj = new JsonData();
        obj["itemKind"] = new JsonData((int)this.itemKind);
        obj["itemType"] = new JsonData(this.itemType);
        obj["itemLevel"] = new JsonData(this.itemLevel);
        return obj;
    }
    
    public override bool parseJSON(JsonData obj)
    {
        try {
            
            // A missing key or wrong value type throws and is logged, and the method returns
            // false. Fields read before the failure keep their new values.
            this.itemKind = (Item.Kind)obj["itemKind"].AsInt;
            this.itemType = obj["itemType"].AsInt;
            this.itemLevel = obj["itemLevel"].AsInt;
            
            return true;
            
        } catch (Exception e) {
            MyUtils.logError("get exception: "+e);
        }
        
        return false;
    }
}
