// Stands in for Unity Ads: no ad is ever ready, and showing one does nothing.
namespace UnityEngine.Advertisements
{
	public static class Advertisement
	{
		public static bool IsReady(string placementId = null) {
			return false;
		}

		public static void Show(string placementId = null) { }
	}
}
