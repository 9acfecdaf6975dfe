/*
 * Builds one multiple-choice quiz question with four choices and a 1-based correct answer.
 * getInstance picks a random type when given Unknown, then init loads the localized question text
 * and creates a random target: a level-1 monster for the two monster questions, or a weapon, armor
 * or potion for the material question. init then calls initAnswerList, which fills answerStrList
 * with display names or sprite filenames and returns the answer's position.
 * createTargetObjectImage later renders that same stored target, so it must run after init.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class Quiz
{
//	* 怪物的夢想武器是……
//	* 這物品是使用下面哪些素材製作而成的？
//	* 怪物天性是……

    public enum AnswerType {
        Text,
        Image,
    }
    
    public enum Type {
        Unknown,
        MonsterDreamWeapon,
        MonsterTalent,
        ItemMaterial,
    }

    public const int TOTAL_TYPE = 3;
    public const int MAX_CHOICES = 4;
    
    /// <summary>
    /// Selects which branch init, initAnswerList and createTargetObjectImage take. An Unknown type
    /// set directly gets no target, no choices and answer 0.
    /// </summary>
    public Quiz.Type type;
    public string message;
    public int choices;
    /// <summary>
    /// 1-based position in answerStrList; 0 means no choice was marked.
    /// </summary>
    public int answer;
    public AnswerType answerType = AnswerType.Text;
    /// <summary>
    /// Holds text names for the monster questions and sprite filenames for the material question,
    /// matching answerType.
    /// </summary>
    public List<string> answerStrList = new List<string>();
    
    // for type == Quiz.Type.MonsterDreamWeapon, Quiz.Type.MonsterTalent
    public Monster targetMonster;
    
    // for type == Quiz.Type.ItemMaterial
    public Item targetItem;
    

    public Quiz()
    {
    }
    
    public static Quiz getInstance(Quiz.Type aType = Quiz.Type.Unknown)
    {
        if (aType == Type.Unknown) {
            aType = getRandomType();
        }
        
        Quiz quiz = new Quiz();
        quiz.type = aType;
        quiz.init();
        return quiz;
    }
    
    public static Quiz.Type getRandomType()
    {
        // Adds 1 to MyUtils.randomInt(3), 3 being the numeric value of ItemMaterial. If randomInt
        // returns 0..2, the result is 1..3, which maps to MonsterDreamWeapon, MonsterTalent or
        // ItemMaterial and never Unknown.
        int randomIndex = 1 + MyUtils.randomInt((int)Type.ItemMaterial);
        return (Quiz.Type)(randomIndex);
    }

    public override string ToString()
    {
        return "[Quiz: "+type+"] message: "+message+", answer: "+answer;
    }

    private void init()
    {
        // The key is built from the numeric type. For example, ItemMaterial (3) gives "S_QUIZ_3".
        this.message = MyUtils.getString("S_QUIZ_"+((int)this.type));
        
        this.choices = MAX_CHOICES;
        
        if (this.type == Quiz.Type.MonsterDreamWeapon ||
            this.type == Quiz.Type.MonsterTalent) {
            
            this.targetMonster = Monster.getInstance(Monster.Type.Unknown, 1, true);
            this.answerType = Quiz.AnswerType.Text;
            
        } else if (this.type == Quiz.Type.ItemMaterial) {
            
            int playerLevel = GameData.instance.getPlayerLevel();
            
            // A roll of 0–32 gives a weapon, 33–65 gives armor, and anything higher gives a
            // potion.
            int p = MyUtils.randomInt(100);
            if (p < 33) {
                
                // For example, player level 25 gives randomInt(2)+1 as the item level. Potions
                // divide by 20 instead, so they rise in level half as fast.
                int itemLevel = MyUtils.randomInt(playerLevel/10)+1;
                this.targetItem = Weapon.getInstance(Weapon.Type.Unknown, itemLevel, Item.Quality.Unknown, true);
                
            } else if (p < 66) {
                
                int itemLevel = MyUtils.randomInt(playerLevel/10)+1;
                this.targetItem = Armor.getInstance(Armor.Type.Unknown, itemLevel, Item.Quality.Unknown, true);
                
            } else {
                
                int itemLevel = MyUtils.randomInt(playerLevel/20)+1;
                Potion.Type potionType = (Potion.Type)( 9 + MyUtils.randomInt(10) );
                this.targetItem = Potion.getInstance(potionType, itemLevel, Item.Quality.Unknown, true);
            }
            this.answerType = Quiz.AnswerType.Image;
        }
        
        // Runs last because initAnswerList reads targetMonster or targetItem, which were set just
        // above.
        this.answer = this.initAnswerList();
    }

    /// <summary>
    /// Appends to answerStrList rather than replacing it. For the monster questions the correct
    /// answer is the monster's own value among three random others. For the material question the
    /// correct answer is the one material the item is not made from.
    /// </summary>
    public int initAnswerList()
    {
        int answerIndex = 0;
        
        switch(this.type) {
            
        case Quiz.Type.MonsterDreamWeapon:
            if (this.targetMonster != null) {

                List<Weapon.Type> aList = Weapon.getTypeList();
                // Removes the correct value so that it cannot also appear as a distractor. The
                // first three entries left after the shuffle become the wrong choices, so at least
                // three other weapon types must exist.
                aList.Remove(this.targetMonster.dreamWeapon);
                MyUtils.shuffle(aList);
                
                List<Weapon.Type> tmpWeapons = new List<Weapon.Type>();
                
                for (int i = 0; i < 3; ++i) {
                    Weapon.Type wt = aList[i];
                    tmpWeapons.Add(wt);
                }
                tmpWeapons.Add(this.targetMonster.dreamWeapon);
                // A second shuffle places the correct answer at a random position among the four.
                MyUtils.shuffle(tmpWeapons);
                
                for (int i = 0; i < tmpWeapons.Count; ++i) {
                    Weapon.Type wt = tmpWeapons[i];
                    string wName = Weapon.getDefaultNameByType(wt);
                    this.answerStrList.Add(wName);
                    
                    if (wt == this.targetMonster.dreamWeapon) {
                        // Records the position plus one, so the first slot gives answer 1.
                        answerIndex = i+1;
                    }
                }
            }
            break;
            
        case Quiz.Type.MonsterTalent:
            if (this.targetMonster != null) {
                
                List<Talent.Type> aList = Talent.getTypeList();
                // Same scheme as the dream-weapon case, using talent types and their names.
                aList.Remove(this.targetMonster.talentType);
                MyUtils.shuffle(aList);
                
                List<Talent.Type> tmpTalents = new List<Talent.Type>();
                
                for (int i = 0; i < 3; ++i) {
                    Talent.Type wt = aList[i];
                    tmpTalents.Add(wt);
                }
                tmpTalents.Add(this.targetMonster.talentType);
                MyUtils.shuffle(tmpTalents);
                
                for (int i = 0; i < tmpTalents.Count; ++i) {
                    Talent.Type wt = tmpTalents[i];
                    string wName = Talent.getNameByType(wt);
                    this.answerStrList.Add(wName);
                    
                    if (wt == this.targetMonster.talentType) {
                        answerIndex = i+1;
                    }
                }
            }
            break;
            
        case Quiz.Type.ItemMaterial:
            if (this.targetItem != null) {
                
                Dictionary<ItemMaterial.Type, int> dict = this.targetItem.getMaterials();
                var keyList = dict.Keys.ToList<ItemMaterial.Type>();
                MyUtils.shuffle(keyList);
                
                List<ItemMaterial.Type> tmpMats = new List<ItemMaterial.Type>();
                // pick 3 materials
                for (int i = 0; i < 3; ++i) {
                    if (i < keyList.Count) {
                        ItemMaterial.Type mt = keyList[i];
                        tmpMats.Add(mt);
                    }
                }
                // pick 1 wrong material
                ItemMaterial.Type wrongMat = ItemMaterial.Type.Unknown;
                int playerLevel = GameData.instance.getPlayerLevel();
                // Makes up to 30 attempts to draw a material the item does not use. If every
                // attempt hits a real one, wrongMat stays Unknown and is still added as the
                // answer.
                for (int wCount = 0; wCount < 30; ++wCount) {
                    
                    ItemMaterial.Type iType = ItemMaterial.Type.Unknown;
                    int wLevel = 0;
                    
                    if (this.targetItem.isPotion) {
                        // For potions the material is 300 plus a level capped at 9. For example,
                        // player level 25 gives randomInt(8) and codes 300–307.
                        wLevel = MyUtils.randomInt(playerLevel/10 + 6);
                        if (wLevel > 9) {
                            wLevel = 9;
                        }
                        iType = (ItemMaterial.Type)( 300 + wLevel );
                    } else {
                        wLevel = MyUtils.randomInt(playerLevel/10 + 2);
                        if (wLevel > 9) {
                            wLevel = 9;
                        }
                        // For other items the base is 100 or 200 with equal odds, plus a level
                        // from randomInt(playerLevel/10 + 2), capped at 9.
                        int matType = (MyUtils.chance(50))? 100 : 200;
                        iType = (ItemMaterial.Type)(matType + wLevel);
                    }
                    
                    if (!keyList.Contains(iType)) {
                        wrongMat = iType;
                        break;
                    }
                }
                tmpMats.Add(wrongMat);
                
                MyUtils.shuffle(tmpMats);
                
                for (int i = 0; i < tmpMats.Count; ++i) {
                    ItemMaterial.Type mt = tmpMats[i];
                    string matFilename = ItemMaterial.getSpriteFilenameByType(mt);
                    this.answerStrList.Add(matFilename);
                    
                    // The answer marks the material that does not belong, not a real one.
                    if (mt == wrongMat) {
                        answerIndex = i+1;
                    }
                }
            }
            break;
        }
        
        return answerIndex;
    }

    public GameObject createTargetObjectImage(float size)
    {
        if (this.type ==  Quiz.Type.MonsterDreamWeapon || this.type ==  Quiz.Type.MonsterTalent) {

            return Monster.createImageObjByType(this.targetMonster.type, 1, Color.white, size);
            
        } else if (this.type == Quiz.Type.ItemMaterial) {
            
            // Passes the value from Item.getType, together with the item's kind and level, to pick
            // the sprite. The image is sized as a square of the given size.
            int itemLevel = Item.getType(this.targetItem);
            Sprite sprite = null;
            sprite = Item.getSpriteByTypeAndLevel(this.targetItem.kind, itemLevel, this.targetItem.level);
            GameObject iObj = MyUtils.createImageGameObject(sprite);
            iObj.SetSize(new Vector2(size, size));
            return iObj;
        }
        
        // Reached only for Unknown, so callers get null.
        return null;
    }

}
