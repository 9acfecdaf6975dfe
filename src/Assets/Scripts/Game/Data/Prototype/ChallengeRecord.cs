using LitJson;

// one player's damage dealt to the hero of a hero challenge
public class ChallengeRecord {

    public string uid;
    public int damage;
    public int count;   // fights

    public static ChallengeRecord getInstance(JsonData jd) {
        ChallengeRecord record = new ChallengeRecord();
        record.uid = jd["uid"].AsString;
        record.damage = jd["damage"].AsInt;
        record.count = jd.AsObject.ContainsKey("count") ? jd["count"].AsInt : 1;
        return record;
    }
}
