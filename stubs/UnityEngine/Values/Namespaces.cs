// Stands in for Unity: namespaces the game only names in a `using`. A namespace exists in the assembly only
// with a type in it, so each gets one small type of Unity's.
using System.Collections.Generic;

namespace UnityEngine.Video
{
	public class VideoClip : Object { }
}

namespace UnityEngine.Rendering
{
	public class SortingGroup : Behaviour
	{
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
	}
}

namespace UnityEngine.Playables
{
	public class PlayableAsset : Object { }
}

namespace UnityEngine.Android
{
	// a desktop run holds every permission
	public struct Permission
	{
		public const string ExternalStorageWrite = "android.permission.WRITE_EXTERNAL_STORAGE";
		public static bool HasUserAuthorizedPermission(string permission) => true;
		/// <summary>
		/// Does nothing in this stub; on Android, Unity shows the system's permission dialog.
		/// </summary>
		public static void RequestUserPermission(string permission) { }
	}
}

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

	// no analytics service here: events go nowhere
	public static class Analytics
	{
		public static AnalyticsResult CustomEvent(string customEventName) => AnalyticsResult.AnalyticsDisabled;
		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData) => AnalyticsResult.AnalyticsDisabled;
	}
}

namespace UnityEngine.Purchasing.Security
{
	public class IAPSecurityException : System.Exception { }
}
