using UnityEngine;
using UnityEngine.Advertisements;

// Shows ads through Unity Ads. When no ad is ready nothing is shown, and a game paused for a video goes on.
public class ADManager : MonoBehaviour
{
	public void showInterstitial()
	{
		if (Advertisement.IsReady()) {
			Advertisement.Show();
		} else {
			MyUtils.log("no interstitial ad is ready");
		}
	}

	public void showVideo()
	{
		if (Advertisement.IsReady("rewardedVideo")) {
			Advertisement.Show("rewardedVideo");
		} else {
			MyUtils.log("no rewarded video ad is ready");
			// getCurrScene can be null here: changeScene clears it, and no MyScene may be found
			// yet.
			MyScene scene = Singleton<GameManager>.Instance.getCurrScene();
			if (scene != null) {
				scene.resume();
			}
		}
	}
}
