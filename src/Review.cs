/*
 * A customer review: the reviewing monster's type, style and display color, a score clamped to
 * Poor through Excellent, a message and a creation time. Static generators clamp a score and turn
 * it into a localized message key, sometimes with a random numbered variant, and pass it to
 * MyUtils.getString with an optional name argument. toJSON and parseJSON store the color as an RGB
 * array and the time as a timestamp string.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class Review : MyJsonObject
{
    /// <summary>
    /// The order of the values matters: checkScore compares them as numbers to clamp a score.
    /// </summary>
    public enum Score {
        Unknown,
        Poor,
        Bad,
        Normal,
        Good,
        Excellent,
    }
    
    /// <summary>
    /// Upper bound for the generic message variants chosen in generateMessageByScoreAndItem.
    /// </summary>
    private const int REIVEW_MESSAGE_TYPE_COUNT = 7;
    
    public Monster.Type monsterType;
    public int monsterStyle = 1;
    public Color monsterDisplayColor = Color.white;
    public Score score;
    public string message;
    public DateTime createdTime = MyUtils.getNowDate();


    public Review()
    {
    }
    
    public static Review getInstance(
         Monster.Type aMonsterType
        ,int aMonsterStyle
        ,Color aMonsterDisplayColor
        ,string aMessage
        ,Review.Score aScore)
    {
        Review review = new Review();
        review.monsterType = aMonsterType;
        review.monsterStyle = aMonsterStyle;
        review.monsterDisplayColor = aMonsterDisplayColor;
        review.message = aMessage;
        // Clamps the score before storing it; Unknown becomes Poor.
        review.score = Review.checkScore(aScore);
        review.createdTime = MyUtils.getNowDate();
        
        // Stores an empty string instead of null, so toJSON writes a string.
        if (review.message == null) {
            review.message = string.Empty;
        }
        return review;
    }

    public override string ToString()
    {
        return "[Review: "+score+"] "+message+", by "+monsterType;
    }
    
    public static Review.Score checkScore(Review.Score aScore)
    {
        // For example, a value cast above Excellent becomes Excellent, and Unknown becomes Poor.
        if (aScore > Review.Score.Excellent) {
            aScore = Review.Score.Excellent;
        } else if (aScore < Review.Score.Poor) {
            aScore = Review.Score.Poor;
        }
        return aScore;
    }

    // ------------------------------------------------------
    public static string generateMessageByNoPurchaseScore(Review.Score score)
    {
        string messageStrKey = null;
        score = Review.checkScore(score);
        
        // Only Poor and Bad get a key. Normal, Good or Excellent leave messageStrKey null when it
        // is passed to getString.
        switch (score) {
            
            case Review.Score.Poor:
                // The key ends with a random variant number from randomIntWithin(1, 3).
                messageStrKey = "S_REVIEW_MSG_POOR_NO_PURCHASE_"+MyUtils.randomIntWithin(1, 3);
                break;
            case Review.Score.Bad:
                messageStrKey = "S_REVIEW_MSG_BAD_NO_PURCHASE_"+MyUtils.randomIntWithin(1, 3);
                break;
        }
        
        return MyUtils.getString(messageStrKey);
    }
    
    public static string generateMessageByNoCheckoutScore(Review.Score score)
    {
        string messageStrKey = null;
        score = Review.checkScore(score);
        
        // Same scheme as the no-purchase messages: only Poor and Bad get a key.
        switch (score) {
            
            case Review.Score.Poor:
                messageStrKey = "S_REVIEW_MSG_POOR_NO_CHECKOUT_"+MyUtils.randomIntWithin(1, 3);
                break;
            case Review.Score.Bad:
                messageStrKey = "S_REVIEW_MSG_BAD_NO_CHECKOUT_"+MyUtils.randomIntWithin(1, 3);
                break;
        }
        
        return MyUtils.getString(messageStrKey);
    }
    
    public static string generateMessageByTrainingScore(Review.Score score)
    {
        string messageStrKey = null;
        score = Review.checkScore(score);
        
        // Every clamped score gets a key, so messageStrKey is never null here.
        switch (score) {
            
            case Review.Score.Poor:
                messageStrKey = "S_REVIEW_MSG_POOR_TRAINING";
                break;
            case Review.Score.Bad:
                messageStrKey = "S_REVIEW_MSG_BAD_TRAINING";
                break;
            case Review.Score.Normal:
                messageStrKey = "S_REVIEW_MSG_NORMAL_TRAINING";
                break;
            case Review.Score.Good:
                messageStrKey = "S_REVIEW_MSG_GOOD_TRAINING";
                break;
            case Review.Score.Excellent:
                messageStrKey = "S_REVIEW_MSG_EXCELLENT_TRAINING";
                break;
        }
        
        return MyUtils.getString(messageStrKey);
    }
    
    public static string generateMessageByMagicTrainingScore(Review.Score score, Magic.Type magicType)
    {
        string messageStrKey = null;
        score = Review.checkScore(score);
        
        switch (score) {
            
            case Review.Score.Poor:
                messageStrKey = "S_REVIEW_MSG_POOR_MAGIC_TRAINING";
                break;
            case Review.Score.Bad:
                messageStrKey = "S_REVIEW_MSG_BAD_MAGIC_TRAINING";
                break;
            case Review.Score.Normal:
                messageStrKey = "S_REVIEW_MSG_NORMAL_MAGIC_TRAINING";
                break;
            case Review.Score.Good:
                messageStrKey = "S_REVIEW_MSG_GOOD_MAGIC_TRAINING";
                break;
            case Review.Score.Excellent:
                messageStrKey = "S_REVIEW_MSG_EXCELLENT_MAGIC_TRAINING";
                break;
        }
        
        string magicName = Magic.getNameByType(magicType);
        // The message key gets the localized magic name as its argument.
        return MyUtils.getString(messageStrKey, magicName);
    }
    
    public static string generateMessageByDIYScore(Review.Score score, Item item)
    {
        string messageStrKey = null;
        score = Review.checkScore(score);
        
        // With a null item the message gets an empty string as its name argument.
        string itemName = (item != null)? item.getDefaultName() : string.Empty;
        
        switch (score) {
            
            case Review.Score.Poor:
                messageStrKey = "S_REVIEW_MSG_POOR_DIY";
                break;
            case Review.Score.Bad:
                messageStrKey = "S_REVIEW_MSG_BAD_DIY";
                break;
            case Review.Score.Normal:
                messageStrKey = "S_REVIEW_MSG_NORMAL_DIY";
                break;
            case Review.Score.Good:
                messageStrKey = "S_REVIEW_MSG_GOOD_DIY";
                break;
            case Review.Score.Excellent:
                messageStrKey = "S_REVIEW_MSG_EXCELLENT_DIY";
                break;
        }
        
        return MyUtils.getString(messageStrKey, itemName);
    }

    public static string generateMessageByScoreAndItem(Review.Score score, Item item)
    {
        int reviewType = 0;
        string itemName = null;
        score = Review.checkScore(score);
        
        // With an item, half the time the message names it. Variant 1 is used for weapons, 2 for
        // armor and 3 for potions, and it stays 0 if the item is none of these. Otherwise a
        // generic variant from randomIntWithin(4, REIVEW_MESSAGE_TYPE_COUNT) is used with a null
        // name.
        if (item != null && MyUtils.chance(50)) {
            itemName = item.getDefaultName();
            if (item.isWeapon) {
                reviewType = 1;
            } else if (item.isArmor) {
                reviewType = 2;
            } else if (item.isPotion) {
                reviewType = 3;
            }
        } else {
            reviewType = MyUtils.randomIntWithin(4, REIVEW_MESSAGE_TYPE_COUNT);
        }

        string messageStrKey = null;
        switch (score) {
            case Review.Score.Poor:
                // For example, a Poor score about a weapon gives "S_REVIEW_MSG_POOR_1".
                messageStrKey = "S_REVIEW_MSG_POOR_"+reviewType;
                break;
            case Review.Score.Bad:
                messageStrKey = "S_REVIEW_MSG_BAD_"+reviewType;
                break;
            case Review.Score.Normal:
                messageStrKey = "S_REVIEW_MSG_NORMAL_"+reviewType;
                break;
            case Review.Score.Good:
                messageStrKey = "S_REVIEW_MSG_GOOD_"+reviewType;
                break;
            case Review.Score.Excellent:
                messageStrKey = "S_REVIEW_MSG_EXCELLENT_"+reviewType;
                break;
        }
        
        return MyUtils.getString(messageStrKey, itemName);
    }

    // --------------------------------------- toJSON -------------------------------------------
    
    public override JsonData toJSON()
    {
        JsonData obj = new JsonData();
        obj["monsterType"] = new JsonData((int)this.monsterType);
        obj["monsterStyle"] = new JsonData(this.monsterStyle);
        
        // Only r, g and b are saved; parseJSON restores alpha as 1.
        List<double> aList = new List<double>();
        aList.Add(this.monsterDisplayColor.r);
        aList.Add(this.monsterDisplayColor.g);
        aList.Add(this.monsterDisplayColor.b);
        obj["monsterDisplayColor"] = MyJsonObject.List2JsonArray<double>(aList);
        
        obj["score"] = new JsonData((int)this.score);
        obj["message"] = new JsonData(this.message);
        // parseJSON reads this back as a string in the "yyyy-MM-dd HH:mm:ss" format, so
        // getTimestamp must write that format.
        obj["createdTime"] = new JsonData(MyUtils.getTimestamp(this.createdTime));
        return obj;
    }
    
    public override bool parseJSON(JsonData obj)
    {
        try {
            
            this.monsterType = (Monster.Type)obj["monsterType"].AsInt;
            this.monsterStyle = obj["monsterStyle"].AsInt;
            
            List<double> aList = MyJsonObject.JsonArray2DoubleList(obj["monsterDisplayColor"]);
            this.monsterDisplayColor = new Color((float)aList[0], (float)aList[1], (float)aList[2], 1F);
            
            // The stored score is not clamped on load, unlike in getInstance.
            this.score = (Review.Score)obj["score"].AsInt;
            this.message = obj["message"].AsString;
            this.createdTime = MyUtils.parseTimestamp(obj["createdTime"].AsString, "yyyy-MM-dd HH:mm:ss");
            
            return true;
            
        } catch (System.Exception e) {
            // Any missing field, short color array or unparsable time lands here. Fields read
            // before the failure keep their new values.
            MyUtils.logError("get exception: "+e);
        }
        
        return false;
    }
}
