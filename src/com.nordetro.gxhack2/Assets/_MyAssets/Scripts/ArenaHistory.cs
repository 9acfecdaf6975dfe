/*
 * Holds one arena battle record filled from a parsed JSON object. parseJSON reads the server's
 * snake_case keys and returns true. If the value is not an object or a required key is missing, it
 * logs the exception and returns false, and fields read before the failure keep their new values.
 */
using System;
using System.Collections.Generic;
using LitJson;

// one arena fight, from the record list of the server
public class ArenaHistory {

    public int pkey;
    public string uid;
    public string opponentUid;
    public string opponentNickname;
    public bool bVictory;
    public int battleTime;
    public DateTime createdTime;

    public bool parseJSON(JsonData jd) {
        try {
            IDictionary<string, JsonData> dic = jd.AsObject;
            pkey = dic["pkey"].AsInt;
            uid = dic["uid"].AsString;
            opponentUid = dic["opponent_uid"].AsString;
            opponentNickname = dic.ContainsKey("opponent_nickname") ? dic["opponent_nickname"].AsString : null;
            // Any value above 0 counts as a win, so 0 or a negative number is a loss.
            bVictory = dic["victory"].AsInt > 0;
            battleTime = dic["battle_time"].AsInt;
            // Without created_time the record takes the current date from MyUtils.getNowDate, so a
            // missing timestamp does not fail the parse.
            createdTime = dic.ContainsKey("created_time") ? MyUtils.parseTimestamp(dic["created_time"].AsString, "yyyy-MM-dd HH:mm:ss") : MyUtils.getNowDate();
            return true;
        } catch (Exception e) {
            MyUtils.logError("get exception: " + e);
        }
        return false;
    }
}
