/*
 * A data holder for a backup sent to or received from a server: user id, token, timestamp and the
 * payload, all strings. toJSON writes them under the keys "uid", "token", "timestamp" and "data",
 * and parseJSON reads the same keys back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class ServerBackupData : MyJsonObject
{
    public string userId;
    public string token;
    public string timestamp;
    public string data;
    

    public ServerBackupData()
    {
    }
    
    // --------------------------------------- toJSON -------------------------------------------
    
    public override JsonData toJSON()
    {
        JsonData obj = new JsonData();
        // The user id is stored under "uid", not under its field name.
        obj["uid"] = new JsonData(this.userId);
        obj["token"] = new JsonData(this.token);
        obj["timestamp"] = new JsonData(this.timestamp);
        obj["data"] = new JsonData(this.data);
        return obj;
    }
    
    public override bool parseJSON(JsonData data)
    {
        try {
            // All four keys must be present. A missing key throws inside the try, gets logged, and
            // the method returns false, keeping any fields already read.
            IDictionary<string, JsonData> obj = data.AsObject;
            
            this.userId = obj["uid"].AsString;
            this.token = obj["token"].AsString;
            this.timestamp = obj["timestamp"].AsString;
            this.data = obj["data"].AsString;
            
            return true;
            
        } catch (Exception e) {
            MyUtils.logError("get exception: "+e);
        }
        
        return false;
    }
}
