/*
 * Holds one record row, with its key, creation time, uid and optional data string, parsed from
 * JSON that uses the snake_case key created_time.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;

public class GameRecord : MyJsonObject {

    public int pkey;
    public DateTime createdTime;
    public string uid;

    public string data;


    // factory
    public static GameRecord getInstance(int aPkey, DateTime aCreatedTime, string aUid) {

        GameRecord instance = new GameRecord();
        instance.pkey       = aPkey;
        instance.createdTime= aCreatedTime;
        instance.uid        = aUid;

        return instance;
    }


    public override string ToString() {
        return "[GameEvent: " + pkey + "], "
        + "createdTime: " + this.createdTime + ", "
        + "uid: " + this.uid;
    }

    /// <summary>
    /// ToLocalTime treats an Unspecified or Utc time as UTC and leaves a Local time unchanged, and
    /// the result is then formatted as a timestamp string.
    /// </summary>
    public string getLocalCreatedTime() {
        DateTime local = this.createdTime.ToLocalTime();
        return MyUtils.getTimestamp(local);
    }


    public override JsonData toJSON() {
        JsonData jsonObj                = new JsonData();
        
        return jsonObj;
    }
    
    /// <summary>
    /// pkey, created_time and uid are required; data is optional and is also skipped when the
    /// stored value is null. A failure is logged and returns false, with the earlier fields already
    /// set.
    /// </summary>
    public override bool parseJSON(JsonData jsonData) {
        try {
            IDictionary<string, JsonData> jsonDict = jsonData.AsObject;
            this.pkey       = jsonDict["pkey"].AsInt;
            this.createdTime= MyUtils.parseTimestamp(jsonDict["created_time"].ToString(), "yyyy-MM-dd HH:mm:ss");
            this.uid        = jsonDict["uid"].AsString;
            if(jsonDict.ContainsKey("data") && jsonDict["data"] != null) {
                this.data       = jsonDict["data"].AsString;
            }
            
            return true;
        } catch(System.Exception e) {
            MyUtils.logError("get exception: " + e);
        }
        
        return false;
    }
    

}
