/*
 * Tracks a party of monsters sent to gather on one land; the party is stored as guid strings and
 * turned back into live Monster objects through GameData each time it is used. A Pioneer is built
 * by getInstance, saved and restored with toJSON and parseJSON, and counts down either from
 * startTime against a two-hour trip or, on Steam, through decreaseRemainTime calls. finish adds
 * money to each monster and grants experience, then adds land materials to GameData and to the
 * shared TempData travel tallies. Those materials are scaled by the party's force against the
 * land's required force.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class Pioneer : MyJsonObject {
    public const int DEFAULT_REMAIN_TIME = 24 * 3600;
    public const int DEFAULT_TRAVEL_DURATION = 2 * 3600;

    /// <summary>
    /// Holds guids rather than Monster references, so save data stays small and monsters are looked
    /// up fresh each time.
    /// </summary>
    private List<string> monsterIds = new List<string>();
    public int landIndex;

    /// <summary>
    /// Used only for the non-Steam countdown; on Steam, remainSeconds drives timing instead.
    /// </summary>
    private DateTime startTime = MyUtils.getNowDate();

    // In Steam, we want to simulate Pioneer's action in realtime manner.
    public int remainSeconds;

    /// <summary>
    /// Rebuilt at the start of every successful finish; until then increaseRes does nothing because
    /// this is null.
    /// </summary>
    private Dictionary<ItemMaterial.Type, int> materialDic;

    public Pioneer() {
    }

    public static Pioneer getInstance(List<Monster> monsters, int landIndex) {
        Pioneer instance = new Pioneer();
        instance.setMonsters(monsters);
        instance.landIndex = landIndex;
        instance.startTime = MyUtils.getNowDate();
        instance.remainSeconds = DEFAULT_REMAIN_TIME;

        return instance;
    }

    /// <summary>
    /// Produces the id list as "[a, b, c]", with a separator before every id except the first.
    /// </summary>
    public override string ToString() {
        string retStr = "[";
        int count = 0;
        foreach ( string id in monsterIds ) {
            if ( count > 0 )
                retStr += ", ";
            retStr += id;

            ++count;
        }
        retStr += "]";

        return "[Pioneer] landIndex: " + landIndex + ", startTime: " + MyUtils.getTimestamp(startTime) + ", remainSeconds: " + remainSeconds + ", monsters: " + retStr;
    }

    ////////////////////////////////////////////////////
    // Monster Util
    private void setMonsters(List<Monster> list) {
        foreach ( Monster monster in list ) {
            monsterIds.Add(monster.guid);
        }
    }

    /// <summary>
    /// Ids whose monster can no longer be found are skipped with a warning, so the result can be
    /// shorter than monsterIds.
    /// </summary>
    public List<Monster> getMonsters() {
        List<Monster> retList = new List<Monster>();
        foreach ( string id in monsterIds ) {
            Monster monster = GameData.instance.getCustomerById(id);
            if ( monster != null )
                retList.Add(monster);
            else
                logWarning("cannot get monster data by id: " + id);
        }

        return retList;
    }

    ////////////////////////////////////////////////////
    // Remain Time
    public int getElapsedSeconds() {
        return MyUtils.getElapsedSeconds(startTime);
    }

    /// <summary>
    /// Off Steam this goes negative once more than DEFAULT_TRAVEL_DURATION has passed since
    /// startTime.
    /// </summary>
    public int getActualRemainTime() {
        if ( GameManager.isPlatformSteam() ) {
            return remainSeconds;
        } else
            return DEFAULT_TRAVEL_DURATION - getElapsedSeconds();
    }

    /// <summary>
    /// Only clears the traveling flag on monsters that still resolve; monsterIds itself is left
    /// unchanged.
    /// </summary>
    public List<Monster> releaseMonsters() {
        List<Monster> returnList = getMonsters();
        foreach ( Monster monster in returnList ) {
            monster.bTraveling = false;
        }

        return returnList;
    }

    ////////////////////////////////////////////////////
    // finish
    public float calculateCollectFactor() {
        List<Monster> monsters = getMonsters();

        Land landData = Land.getInstance(landIndex);
        if ( landData != null ) {
            int compForce  = GameManager.calculateMonstersForce(monsters);
            int reqForce   = landData.calculateReqForce();

            float factor = (float)compForce / (float)reqForce;
            if ( factor < 0.0001f )
                factor = 0;
            else if ( factor > 1 )
                factor = 1;

            return factor;
        }
        return 0;
    }

    private void earnExp(Land land) {
        if ( land != null ) {
            // Created lazily so several finishing pioneers can add to the same companion list.
            if ( TempData.instance.finishedTravelCompanions == null )
                TempData.instance.finishedTravelCompanions = new List<Monster>();

            int avgLevel = land.getAvgMonsterLevel();
            int deadExp = Monster.calculateDeadExp(avgLevel);

            List<Monster> monsters = getMonsters();
            // totalDeadExp is computed here but not used in the loop below.
            int totalDeadExp = (int)(deadExp * land.enemyCount);
            foreach ( Monster m in monsters ) {
                // Keeps the companion list free of duplicates when a monster finishes more than
                // one trip.
                if ( TempData.instance.finishedTravelCompanions.Contains(m) == false )
                    TempData.instance.finishedTravelCompanions.Add(m);

                float rand = MyUtils.randomWithin(0.03f, 0.08f);
                // Each monster kills a random 3%–8% of the land's enemies; e.g. 100 enemies at
                // 0.05 gives 5 kills and 5 × deadExp experience.
                int killCount = Mathf.RoundToInt(land.enemyCount * rand);

                TempData.instance.increaseMonsterKillCount(m, killCount);

                int gainExp = (int)(deadExp * killCount);
                TempData.instance.increaseMonsterEarnedExp(m, gainExp);

                m.increaseExp(gainExp);
                m.levelUp();
            }
        }
    }

    /// <summary>
    /// Returns true only when the land exists. Passing false keeps the monsters traveling, which
    /// decreaseRemainTime uses for the repeating Steam loop.
    /// </summary>
    public bool finish(bool bReleaseMonster = true) {
        log("pioneer did finish! " + ToString());

        if ( TempData.instance.travelResult == null )
            TempData.instance.travelResult = new Dictionary<ItemMaterial.Type, int>();

        if ( bReleaseMonster )
            releaseMonsters();

        if ( payReward() ) {
            materialDic = new Dictionary<ItemMaterial.Type, int>();

            Land landData = Land.getInstance(landIndex);
            // Each tree and rock adds 7 units of one random type, while each herb adds 1.
            int amountCount = 7;

            if ( landData != null ) {
                earnExp(landData);

                float factor = calculateCollectFactor();

                // With a factor of 0 nothing is gathered, but experience is still granted and the
                // factor still enters the running average below.
                if ( factor > 0 ) {
                    // increase amounts and give this material items to the component.
                    for ( int i = 0; i < landData.treeCount; ++i ) {
                        ItemMaterial.Type type = landData.getRandomWoodType();
                        increaseRes(type, amountCount);
                    }

                    for ( int i = 0; i < landData.rockCount; ++i ) {
                        ItemMaterial.Type type = landData.getRandomOreType();
                        increaseRes(type, amountCount);
                    }

                    for ( int i = 0; i < landData.herbCount; ++i ) {
                        ItemMaterial.Type type = landData.getRandomHerbType();
                        increaseRes(type, 1);
                    }

                    // The keys are copied so that values can be rewritten while looping; e.g. 3
                    // trees of one wood give 21, and a factor of 0.4 turns that into
                    // RoundToInt(8.4) = 8.
                    List<ItemMaterial.Type> keys = new List<ItemMaterial.Type>(materialDic.Keys);
                    foreach ( ItemMaterial.Type key in keys ) {
                        int count = materialDic[key];
                        materialDic[key] = Mathf.RoundToInt(count * factor);
                    }

                    foreach ( KeyValuePair<ItemMaterial.Type, int> pair in materialDic ) {
                        ItemMaterial.Type type = pair.Key;
                        int count = pair.Value;
                        GameData.instance.increaseMaterial(type, count);

                        // temp data, will need to reference later
                        Dictionary<ItemMaterial.Type, int> tmpDic = TempData.instance.travelResult;
                        if ( tmpDic.ContainsKey(type) == false )
                            tmpDic.Add(type, count);
                        else
                            tmpDic[type] += count;
                    }
                }

                // Post-increment yields the count before this trip, so the next line keeps a
                // running mean; e.g. a mean of 0.5 over 1 trip plus a new factor of 1 gives (0.5 ×
                // 1 + 1) / 2 = 0.75.
                int travelCount = TempData.instance.travelResultCount++;

                TempData.instance.travelResultFactor = ( ( TempData.instance.travelResultFactor * travelCount ) + factor ) / ( travelCount + 1 ); 
                return true;

            } else
                logWarning("cannot get the land data! landIndex: " + landIndex);
        } else
            log("pay reward failed...");

        return false;
    }

    /// <summary>
    /// Adds each monster's pioneer cost to that monster's money; as written, it reports success
    /// every time.
    /// </summary>
    private bool payReward() {
        bool retVal = true;

        List<Monster> monsters = getMonsters();
        foreach ( Monster monster in monsters ) {
            int curMoney = monster.getPioneerCost();
            monster.increaseMoney(curMoney);
        }

        return retVal;
    }

    public void cancel() {
        releaseMonsters();
    }

    private void increaseRes(ItemMaterial.Type resType, int amount) {
        if ( materialDic != null ) {
            if ( materialDic.ContainsKey(resType) )
                materialDic[resType] += amount;
            else
                materialDic.Add(resType, amount);
        }
    }

    /// <summary>
    /// Has an effect only on Steam. When the timer drops below zero the trip completes without
    /// releasing the monsters, and the timer refills to a full day, so gathering repeats.
    /// </summary>
    public void decreaseRemainTime(int val) {
        if ( GameManager.isPlatformSteam() ) {
            remainSeconds -= val;
            if ( remainSeconds < 0 ) {
                finish(false);
                remainSeconds = DEFAULT_REMAIN_TIME;
            }
        }
    }

    ////////////////////////////////////////////////////
    // parsing
    public override JsonData toJSON() {
        JsonData jsonObj = new JsonData();
        jsonObj["landIndex"] = new JsonData(landIndex);
        jsonObj["startTime"] = new JsonData(MyUtils.getTimestamp(startTime));
        jsonObj["remainSeconds"] = new JsonData(remainSeconds);
        jsonObj["monsterIds"] = List2JsonArray(monsterIds);
        return jsonObj;
    }

    /// <summary>
    /// Keys that are missing keep their current values. On an exception, fields already assigned
    /// stay changed, the error is logged and false is returned.
    /// </summary>
    public override bool parseJSON(JsonData jsonData) {
        try {
            IDictionary<String, JsonData> parsedData = jsonData.AsObject;

            if ( parsedData.ContainsKey("landIndex") )
                landIndex = parsedData["landIndex"].AsInt;

            if ( parsedData.ContainsKey("startTime") )
                startTime = MyUtils.parseTimestamp(parsedData["startTime"].ToString(), "yyyy-MM-dd HH:mm:ss");

            if ( parsedData.ContainsKey("remainSeconds") )
                remainSeconds = parsedData["remainSeconds"].AsInt;

            if ( parsedData.ContainsKey("monsterIds") )
                monsterIds = JsonArray2StringList(parsedData["monsterIds"]);

            return true;
        } catch ( Exception e ) {
            MyUtils.logError("get exception: " + e);
        }

        return false;
    }
}
