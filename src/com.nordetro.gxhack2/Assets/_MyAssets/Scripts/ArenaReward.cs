/*
 * Holds one arena reward read from a JSON object: its kind, amount, claim status and an optional
 * ranking. parseJSON logs and returns false when a required key is missing, and generateTitle
 * builds the display title from the ranking.
 */
using System;
using System.Collections.Generic;
using LitJson;

// a reward the arena gave the player (claimed through ConnManager.cliamArenaReward)
public class ArenaReward {

    public enum Type {
        Unknown = 0,
        Gem,
        Money,
    }

    public enum Status {
        UNCLAIMED = 0,
        CLAIMED,
    }

    public int pkey;
    public Type type;
    public int amount;
    public int ranking;
    public Status status;
    public DateTime createdTime;

    public string generateTitle() {
        // ranking is 0 when the JSON had no ranking key, which selects the plain title; ranking 3,
        // for example, formats S_ARENA_REWARD_TITLE_RANKING with 3.
        if (ranking > 0) {
            return MyUtils.getString("S_ARENA_REWARD_TITLE_RANKING", ranking);
        }
        return MyUtils.getString("S_ARENA_REWARD_TITLE");
    }

    public bool parseJSON(JsonData jd) {
        try {
            IDictionary<string, JsonData> dic = jd.AsObject;
            pkey = dic["pkey"].AsInt;
            // The int is cast without a check, so a number outside the enum keeps its raw value
            // instead of becoming Unknown; the same holds for status.
            type = (Type)dic["type"].AsInt;
            amount = dic["amount"].AsInt;
            ranking = dic.ContainsKey("ranking") ? dic["ranking"].AsInt : 0;
            status = (Status)dic["status"].AsInt;
            createdTime = dic.ContainsKey("created_time") ? MyUtils.parseTimestamp(dic["created_time"].AsString, "yyyy-MM-dd HH:mm:ss") : MyUtils.getNowDate();
            return true;
        } catch (Exception e) {
            MyUtils.logError("get exception: " + e);
        }
        return false;
    }
}
