/*
 * Holds one row of the arena ranking list. parseJSON fills it from a JSON object, and returns
 * false after logging when the data is not an object or a required key is missing. nickname and
 * country_code may be absent and then stay null.
 */
using System;
using System.Collections.Generic;
using LitJson;

// one line of the arena ranking list
public class ArenaRanking {

    public int pkey;
    public string uid;
    public string nickname;
    public string countryCode;
    public int ranking;
    public int score;
    public int win;
    public int lose;

    /// <summary>
    /// A null or empty nickname falls back to the uid, so a row parsed without a nickname key shows
    /// its uid.
    /// </summary>
    public string getDisplayName() {
        return string.IsNullOrEmpty(nickname) ? uid : nickname;
    }

    public bool parseJSON(JsonData jd) {
        try {
            IDictionary<string, JsonData> dic = jd.AsObject;
            pkey = dic["pkey"].AsInt;
            uid = dic["uid"].AsString;
            nickname = dic.ContainsKey("nickname") ? dic["nickname"].AsString : null;
            countryCode = dic.ContainsKey("country_code") ? dic["country_code"].AsString : null;
            ranking = dic["ranking"].AsInt;
            score = dic["score"].AsInt;
            win = dic["win"].AsInt;
            lose = dic["lose"].AsInt;
            return true;
        } catch (Exception e) {
            MyUtils.logError("get exception: " + e);
        }
        return false;
    }
}
