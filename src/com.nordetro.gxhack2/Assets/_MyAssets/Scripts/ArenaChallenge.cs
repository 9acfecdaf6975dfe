/*
 * Reads an arena party from JSON and writes its monsters back as a JSON array. parseJSON fills the
 * owner fields and turns each "party_data" entry into a Monster, while the name helpers build
 * localized string keys from the enum names.
 */
using System;
using System.Collections.Generic;
using LitJson;

// a party registered in the arena (the player's own or an opponent's)
public class ArenaChallenge {

    public enum Category {
        Unknown = 0,
        v44,    // 4 vs 4
        v88,    // 8 vs 8
    }

    public enum Rule {
        Unknown = 0,
        Ranking,
        Friendly,
    }

    public int pkey;
    public string uid;
    public string nickname;
    public Rule rule = Rule.Ranking;
    public Category category = Category.v44;
    public List<Monster> monsters = new List<Monster>();

    public static string getRuleName(Rule aRule) {
        // Ranking looks up "S_ARENA_RULE_RANKING".
        return MyUtils.getString("S_ARENA_RULE_" + aRule.ToString().ToUpper());
    }

    public static string getRuleDescription(Rule aRule) {
        return MyUtils.getString("S_ARENA_RULE_" + aRule.ToString().ToUpper() + "_DESC");
    }

    public string getDisplayName() {
        // A party without a nickname is shown by its uid.
        return string.IsNullOrEmpty(nickname) ? uid : nickname;
    }

    // the party as ConnManager sends it ("party_data")
    public JsonData getMonstersJsonData() {
        JsonData arr = new JsonData();
        arr.SetJsonType(JsonType.Array);
        foreach (Monster m in monsters) {
            arr.Add(m.toJSON());
        }
        return arr;
    }

    public bool parseJSON(JsonData jd) {
        try {
            IDictionary<string, JsonData> dic = jd.AsObject;
            // Missing required keys throw and end in the catch with a false result; fields set
            // before the failure keep their new values.
            pkey = dic["pkey"].AsInt;
            uid = dic["uid"].AsString;
            nickname = dic.ContainsKey("nickname") ? dic["nickname"].AsString : null;
            rule = (Rule)dic["rule"].AsInt;
            category = (Category)dic["category"].AsInt;
            monsters = new List<Monster>();
            if (dic.ContainsKey("party_data")) {
                foreach (JsonData md in dic["party_data"].AsArray) {
                    Monster m = Monster.getInstanceByJsonData(md);
                    // Entries that Monster.getInstanceByJsonData can't build are skipped, so the
                    // party may end up smaller than the data.
                    if (m != null) {
                        monsters.Add(m);
                    }
                }
            }
            return true;
        } catch (Exception e) {
            MyUtils.logError("get exception: " + e);
        }
        return false;
    }
}
