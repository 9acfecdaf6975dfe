/*
 * Holds one game day's counters (day number, income, cost, visits, items sold) and turns them to
 * and from a flat JSON object whose keys match the field names; getDateString labels the day with
 * a localized word.
 */
using System;
using System.Collections.Generic;
using LitJson;

// income and cost of one game day
public class DailyReport : MyJsonObject {

    public int day;
    public int income;
    public int cost;
    public int visits;
    public int soldCount;

    public static DailyReport getInstance() {
        return new DailyReport();
    }

    public string getDateString() {
        return MyUtils.getString("S_DAY") + " " + day;
    }

    public override JsonData toJSON() {
        JsonData jsonData = new JsonData();
        jsonData["day"] = new JsonData(day);
        jsonData["income"] = new JsonData(income);
        jsonData["cost"] = new JsonData(cost);
        jsonData["visits"] = new JsonData(visits);
        jsonData["soldCount"] = new JsonData(soldCount);
        return jsonData;
    }

    public override bool parseJSON(JsonData jsonData) {
        // Every key must be present. A missing or bad value throws, which is logged and returns
        // false, and fields read before it have already been overwritten.
        try {
            IDictionary<string, JsonData> dic = jsonData.AsObject;
            day = dic["day"].AsInt;
            income = dic["income"].AsInt;
            cost = dic["cost"].AsInt;
            visits = dic["visits"].AsInt;
            soldCount = dic["soldCount"].AsInt;
            return true;
        } catch (Exception e) {
            MyUtils.logError("get exception: " + e);
        }
        return false;
    }
}
