/*
 * Holds one hero challenge as sent by the server: the hero's type, level and hp, the fighters'
 * damage records and the companions. getInstance builds it from a JSON object. It returns null for
 * input that is not an object, or when any exception is thrown while reading, such as a missing
 * required key. calculateReward turns one fighter's damage into gems, money and material according
 * to that damage's share of maxHp, with extra gems for the top damage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

// a hero challenge from the game's server: players fight the hero together within a time limit
public class Challenge {

    public enum Status {
        Unknown = 0,
        Joined,
        HasClaimedReward,
    }

    public int pkey;
    public string creator;
    public Monster.Type heroType;
    public int level;
    public int hp;
    public int maxHp;
    public Monster hero;
    public int remainTime;      // seconds
    public int fighterNumber;
    public List<ChallengeRecord> records = new List<ChallengeRecord>();
    public List<Friend> companions = new List<Friend>();
    public Friend selectedFriend;
    /// <summary>
    /// A new instance counts as joined, with its time measured from the moment it is constructed.
    /// </summary>
    public Status status = Status.Joined;
    public DateTime joinedTime = MyUtils.getNowDate();

    public static Challenge getInstance(JsonData jd) {
        if (jd == null || !jd.IsObject) {
            return null;
        }
        try {
            IDictionary<string, JsonData> dic = jd.AsObject;
            Challenge c = new Challenge();
            c.pkey = dic["pkey"].AsInt;
            c.creator = dic["uid"].AsString;
            c.heroType = (Monster.Type)dic["hero_type"].AsInt;
            c.level = dic["level"].AsInt;
            c.maxHp = dic["max_hp"].AsInt;
            // hp and fighter_number are optional: a missing hp means the hero is untouched, so hp
            // equals maxHp, and a missing fighter_number gives 0.
            c.hp = dic.ContainsKey("hp") ? dic["hp"].AsInt : c.maxHp;
            c.remainTime = dic["remain_time"].AsInt;
            c.fighterNumber = dic.ContainsKey("fighter_number") ? dic["fighter_number"].AsInt : 0;
            if (dic.ContainsKey("monster_data")) {
                c.hero = Monster.getInstanceByJsonData(dic["monster_data"]);
            }
            // The hero's own hp values are replaced by the challenge's, so the two agree.
            if (c.hero != null) {
                c.hero.maxHp = c.maxHp;
                c.hero.hp = c.hp;
            }
            if (dic.ContainsKey("records")) {
                foreach (JsonData rd in dic["records"].AsArray) {
                    c.records.Add(ChallengeRecord.getInstance(rd));
                }
            }
            if (dic.ContainsKey("companions")) {
                foreach (JsonData fd in dic["companions"].AsArray) {
                    // A companion without monster_data is added with a null monster.
                    Monster m = fd.AsObject.ContainsKey("monster_data") ? Monster.getInstanceByJsonData(fd["monster_data"]) : null;
                    c.companions.Add(Friend.getInstance(fd["uid"].AsString, m, Friend.STATUS_ACCEPTED));
                }
            }
            return c;
        } catch (Exception e) {
            MyUtils.logError("get exception: " + e);
        }
        return null;
    }

    // the time is up or the hero is defeated
    public bool isEnd() {
        // A timeout also ends the challenge, while isFinished needs the hero's hp to reach 0.
        return remainTime <= 0 || hp <= 0;
    }

    // the hero is defeated: the rewards can be claimed
    public bool isFinished() {
        return hp <= 0;
    }

    public int getElaspedSeconds() {
        return MyUtils.getElapsedSeconds(joinedTime);
    }

    public static int getRewardGem(int level) {
        // Integer division: level 25 gives 5+2 = 7 gems.
        return 5 + level / 10;
    }

    public static int getRewardExtraGem(int level) {
        // Level 25 gives 1+1 = 2 extra gems.
        return 1 + level / 20;
    }

    public static int getRewardMoney(int level) {
        return level * 1000;
    }

    public static int getRewardMaterial(int level) {
        // Level 25 gives 1+2 = 3 material.
        return 1 + level / 10;
    }

    // rewards for a fighter by the share of the damage dealt; the top fighter gets the extra gems
    public Dictionary<string, int> calculateReward(int damage) {
        // The share is clamped to 0..1, and a maxHp of 0 gives 0 instead of a division by zero.
        float ratio = maxHp > 0 ? Mathf.Clamp01((float)damage / maxHp) : 0f;
        Dictionary<string, int> dict = new Dictionary<string, int>();
        // Top means no record has more damage, so tied fighters all count as top. With no records
        // at all, any positive damage is top.
        bool bTop = damage > 0 && records.TrueForAll(r => r.damage <= damage);
        dict["extra_gem"] = bTop ? getRewardExtraGem(level) : 0;
        // For level 25, maxHp 1000 and damage 300, ratio is 0.3: gem = round(7*0.3) = 2, money =
        // round(25000*0.3) = 7500, material = max(1, round(3*0.3)) = 1. Any positive damage earns
        // at least one gem and one material, while money has no floor.
        dict["gem"] = damage > 0 ? Mathf.Max(1, Mathf.RoundToInt(getRewardGem(level) * ratio)) : 0;
        dict["money"] = Mathf.RoundToInt(getRewardMoney(level) * ratio);
        dict["material"] = damage > 0 ? Mathf.Max(1, Mathf.RoundToInt(getRewardMaterial(level) * ratio)) : 0;
        return dict;
    }
}
