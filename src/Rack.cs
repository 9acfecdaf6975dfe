/*
 * An Equipment subclass that holds a list of items in the store, limited by a capacity and an
 * accepted item kind that both come from the rack's type and level. getInstance sets the type and
 * level before _init, which runs the base setup and then init; init derives capacity, display
 * count and accepted kind, and points each held item back at this rack. addItem enforces those
 * limits, while parseJSON appends stored items directly without them. toJSON and parseJSON extend
 * the base Equipment serialization with an "items" array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.UI;

public class Rack : Equipment
{
    public const int DEFAULT_CAPACITY = 4;
    public const int DEFAULT_CAPACITY_CHEST = 10;
    public const int DEFAULT_DISPLAY_NUMBER = 4;
    
    /// <summary>
    /// Maximum item count, computed by initCapacity.
    /// </summary>
    public int capacity;
    public int displayNumber;
    /// <summary>
    /// Unknown means any kind is accepted; addItem relies on this for vending machines.
    /// </summary>
    public Item.Kind acceptableItemKind;
    
    /// <summary>
    /// Only addItem sets item.rack. Items added by parseJSON get their back-reference when init
    /// runs.
    /// </summary>
    private List<Item> items = new List<Item>();
    
    public Rack()
    {
    }
    
    public static Rack getInstance(Equipment.Type aType, int aLevel=1)
    {
        Rack rack = new Rack();
        rack.type = aType;
        rack.level = aLevel;
        rack._init();
        return rack;
    }
    
    public override string ToString()
    {
        String s = "[Rack: "+type+"]"+
                    " filename: "+this.filename+", level: "+this.level+
                    ", priority: "+this.priority+", bStashed: "+this.bStashed+
                    ", (x, y) = ("+this.x+", "+this.y+")"+
                    ", capacity: "+this.capacity+", displayNumber: "+this.displayNumber+", acceptableItemKind: "+this.acceptableItemKind+
                    ", guid: "+this.guid;
        return s;
    }

    protected override void _init()
    {
        base._init();
        this.init();
    }

    public override void init()
    {
        base.init();

        this.initCapacity();
        this.initDisplayNumber();
        this.initAcceptableItemType();
        
        // Sets each item's back-reference and reinitializes it. Items read by parseJSON have no
        // rack until this runs.
        foreach(Item item in this.items) {
            item.rack = this;
            item.init();
        }
    }

    public override void reset()
    {
        base.reset();
        // Drops all items after the base state is reset.
        this.items.Clear();
    }
    
    public void makeAllItemsAppeared()
    {
        foreach(Item item in this.items) {
            item.bDisappear = false;
        }
    }

    private void initCapacity()
    {
        if (this.type == Equipment.Type.Chest) {
            this.capacity = DEFAULT_CAPACITY_CHEST;
        } else {
            this.capacity = Rack.DEFAULT_CAPACITY;
            if (this.type == Equipment.Type.PotionRack ||
                this.type == Equipment.Type.VendingMachine) {
                this.capacity *= 2;
            }
        }
        // Capacity scales linearly with level. For example, a level-3 PotionRack gets 4 × 2 × 3 =
        // 24 slots, and a level-2 Chest gets 10 × 2 = 20.
        this.capacity *= this.level;
    }
    
    private void initDisplayNumber()
    {
        // Does not depend on level except for ArmorRack. ArmorRack shows 8 from level 2 on,
        // PotionRack always shows 8, and every other type shows 4.
        this.displayNumber = Rack.DEFAULT_DISPLAY_NUMBER;
        if (this.type == Equipment.Type.ArmorRack) {
            if (this.level >= 2) {
                this.displayNumber *= 2;
            }
        } else if (this.type == Equipment.Type.PotionRack) {
            this.displayNumber *= 2;
        }
    }
    

    private void initAcceptableItemType()
    {
        // Chest and any other unlisted type leave acceptableItemKind unchanged.
        switch (this.type) {
            
            case Equipment.Type.WeaponRack:
                this.acceptableItemKind = Item.Kind.Weapon;
                break;
                
            case Equipment.Type.ArmorRack:
                this.acceptableItemKind = Item.Kind.Armor;
                break;
                
            case Equipment.Type.PotionRack:
                this.acceptableItemKind = Item.Kind.Potion;
                break;
                
            case Equipment.Type.VendingMachine:
                this.acceptableItemKind = Item.Kind.Unknown;
                break;
        }
    }

    /// <summary>
    /// Maps an item kind to the rack type built for it. It returns Unknown for a null item or any
    /// other kind, and never returns Chest or VendingMachine.
    /// </summary>
    public static Equipment.Type getAvailableTypeByItem(Item aItem)
    {
        Equipment.Type eqType = Equipment.Type.Unknown;
        if (aItem != null) {
            switch (aItem.kind) {
                case Item.Kind.Weapon:
                    eqType = Equipment.Type.WeaponRack;
                    break;
                case Item.Kind.Armor:
                    eqType = Equipment.Type.ArmorRack;
                    break;
                case Item.Kind.Potion:
                    eqType = Equipment.Type.PotionRack;
                    break;
            }
        }
        return eqType;
    }
    
    public override Equipment copy()
    {
        Rack rack = Rack.getInstance(this.type, this.level);
        rack.x = this.x;
        rack.y = this.y;
        // The copy starts with an empty item list, so held items are not carried over. The derived
        // fields are copied even though getInstance has already computed them from the same type
        // and level.
        rack.items = new List<Item>();
        rack.capacity = this.capacity;
        rack.displayNumber = this.displayNumber;
        rack.acceptableItemKind = this.acceptableItemKind;
        return rack;
    }
    
    public override string getDesc()
    {
        // Stays null for any type not matched below.
        string desc = null;
        
        string itemKindStr = string.Empty;
        switch (this.type) {
            case Equipment.Type.WeaponRack:
                itemKindStr = MyUtils.getString("S_WEAPON");
                desc = MyUtils.getString("S_EQ_RACK_DESC", this.capacity, itemKindStr);
                break;
            case Equipment.Type.ArmorRack:
                itemKindStr = MyUtils.getString("S_ARMOR");
                desc = MyUtils.getString("S_EQ_RACK_DESC", this.capacity, itemKindStr);
                break;
            case Equipment.Type.PotionRack:
                itemKindStr = MyUtils.getString("S_POTION");
                desc = MyUtils.getString("S_EQ_RACK_DESC", this.capacity, itemKindStr);
                break;
            case Equipment.Type.Chest:
                desc = MyUtils.getString("S_EQ_CHEST_DESC", this.capacity);
                break;
            case Equipment.Type.VendingMachine:
                desc = MyUtils.getString("S_EQ_VENDING_MACHINE_DESC", this.capacity);
                break;
        }
        return desc;
    }

    public static Sprite getPotionRackGlassSprite()
    {
        string key = "store_potion_rack_glass";
        return MyUtils.getSpriteFromSheet(key, "store_atlas");
    }
    
    // --------------------------------------- items -----------------------------------------
    
    public bool isCapacityEnough()
    {
        // True while at least one slot is free, so a full rack returns false.
        return this.capacity > this.items.Count;
    }
    
    public bool isContainItem(Item item)
    {
        return this.items.Contains(item);
    }

    public List<Item> getItems()
    {
        // Returns the live list, so changes made through it skip addItem's capacity and kind
        // checks.
        return this.items;
    }
    
    public List<Item> getAppearedItems()
    {
        // Builds a new list of items whose bDisappear flag is false; changing that list does not
        // affect the rack.
        List<Item> aList = new List<Item>();
        
        foreach(Item item in this.items) {
            if (!item.bDisappear) {
                aList.Add(item);
            }
        }
        
        return aList;
    }
    
    /// <summary>
    /// Succeeds only if the item is non-null, the rack has a free slot, the item is not already
    /// held, and its kind matches or the rack accepts Unknown. A duplicate returns false without
    /// logging. A null item goes to the else branch and logs the capacity message.
    /// </summary>
    public bool addItem(Item item)
    {
        if (item != null && this.items.Count < this.capacity) {
            if (!this.items.Contains(item)) {
                if (this.acceptableItemKind == item.kind || this.acceptableItemKind == Item.Kind.Unknown) {
                    this.items.Add(item);
                    item.rack = this;
                    return true;
                }
                MyJsonObject.logWarning("wrong item kind: "+item.kind+", rack acceptable kind: "+this.acceptableItemKind);
            }
        } else {
            MyJsonObject.log("capacity exceeds: "+this.capacity);
        }
        return false;
    }
    
    public bool removeItem(Item item)
    {
        if (item != null) {
            // Returns whatever List.Remove reports, so false when the item was not held.
            return this.items.Remove(item);
        }
        return false;
    }
    
    public void clearItems()
    {
        this.items.Clear();
    }
    
    // --------------------------------------- toJSON -------------------------------------------

    public override JsonData toJSON()
    {
        // Writes the base Equipment fields first, then adds the items array.
        JsonData obj = base.toJSON();
        
        obj["items"] = MyJsonObject.List2JsonArray<Item>(this.items);
        
        return obj;
    }
    
    public override bool parseJSON(JsonData jsonData)
    {
        try {
            
            // Reads the base fields before the items.
            base.parseJSON(jsonData);
            
            IDictionary<string, JsonData> rackData = jsonData.AsObject;
            
            // A missing or null "items" entry only logs a warning, and the method still returns
            // true.
            if (rackData.ContainsKey("items")) {
                JsonData itemsData = rackData["items"];
                if (itemsData != null) {
                    // Because this stays false, an item whose parseJSON fails is still added to
                    // the list.
                    bool bSkipBroken = false;
                    List<JsonData> aList = itemsData.AsArray;
                    // Appends to any items already held without checking capacity or kind. Entries
                    // of any kind other than Weapon, Armor or Potion are skipped.
                    foreach (JsonData eObj in aList) {
                        Item.Kind itemKind = (Item.Kind)eObj["kind"].AsInt;
                        if (itemKind == Item.Kind.Weapon) {
                            Weapon weapon = new Weapon();
                            bool ok = weapon.parseJSON(eObj);
                            if (ok || (!ok && !bSkipBroken)) {
                                this.items.Add(weapon);
                            }
                            continue;
                        } else if (itemKind == Item.Kind.Armor) {
                            Armor armor = new Armor();
                            bool ok = armor.parseJSON(eObj);
                            if (ok || (!ok && !bSkipBroken)) {
                                this.items.Add(armor);
                            }
                            continue;
                        } else if (itemKind == Item.Kind.Potion) {
                            Potion potion = new Potion();
                            bool ok = potion.parseJSON(eObj);
                            if (ok || (!ok && !bSkipBroken)) {
                                this.items.Add(potion);
                            }
                            continue;
                        }
                    }
                } else {
                    MyJsonObject.logWarning("itemsData is null!");
                }
            } else {
                MyJsonObject.logWarning("there is no items json data! type: "+this.type);
            }
            
            return true;
            
        } catch (System.Exception e) {
            // Items parsed before the exception stay in the list even though the method returns
            // false.
            MyUtils.logError("get exception: "+e);
        }
        
        return false;
    }
}
