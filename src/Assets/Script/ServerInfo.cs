using UnityEngine;
using LitJson;
using System;

public class ServerInfo : Singleton<ServerInfo>
{
    #region variables

    public string version;                          // game version
    public bool bForceUpdate = true;                // flag whether the update is forced or recommended

    public bool bPlayRewardedVideoAd = true;        // flag whether the rewarded video advertisement will be shown
    public bool bPlayInterstitialAd = true;         // flag whether the popup advertisement will be shown
    public bool bPlayBanerAd = true;                  // flag whether the banner advertisement will be shown

    /// <summary>
    /// Set once when the object is constructed. ToString prints it through MyUtils.getTimestamp
    /// rather than DateTime's own format.
    /// </summary>
    public DateTime systemTime = MyUtils.getNowDate();
    #endregion

    #region init
    #endregion

    #region messages
    #endregion

    #region transaction
    #endregion

    #region querying

    /// <summary>
    /// Multi-line dump of every field between separator lines, for reading in the console.
    /// </summary>
    public override string ToString()
    {
        return "====================================================" +
                "\n[ServerInfo]" +
                "\nversion: " + version +
                "\nforce update:" + bForceUpdate +
                "\nrewarded video: " + bPlayRewardedVideoAd +
                "\ninterstitial: " + bPlayInterstitialAd +
                "\nbanner: " + bPlayBanerAd +
                "\nsystem time: " + MyUtils.getTimestamp(systemTime) +
                "\n====================================================";
    }

    /// <summary>
    /// Writes the ToString dump to the Unity console.
    /// </summary>
    public void Info()
    {
        UnityEngine.Debug.Log(this.ToString());
    }
    #endregion

}
