// Stands in for Unity: UnityEngine.Application (data folder from GAME_DATA_DIR, quitting ends the host's frame loop).
using System;
using System.Globalization;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German,
		Greek, Hebrew, Hungarian = 18, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian,
		Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
	}

	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public static class Application
	{
		// the game's version (Unity's player settings): the newest that its data upgrades name
		public const string VERSION = "1.4.3";

		// GAME_DATA_DIR if set, else ~/.goblinshop; created on first use
		public static string persistentDataPath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				if (string.IsNullOrEmpty(dir))
					dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".goblinshop");
				Directory.CreateDirectory(dir);
				return dir.Replace('\\', '/');
			}
		}

		public static string version => VERSION;
		public static RuntimePlatform platform =>
			RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer :
			RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
		public static bool isMobilePlatform => false;
		public static bool isEditor => false;
		// from the user's UI culture
		public static SystemLanguage systemLanguage
		{
			get
			{
				CultureInfo c = CultureInfo.CurrentUICulture;
				if (c.TwoLetterISOLanguageName == "zh")
					return c.Name.Contains("Hant") || c.Name.EndsWith("TW") || c.Name.EndsWith("HK") || c.Name.EndsWith("MO") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
				while (!c.Parent.Equals(CultureInfo.InvariantCulture) && !c.IsNeutralCulture) c = c.Parent;
				return Enum.TryParse(c.EnglishName, out SystemLanguage l) ? l : SystemLanguage.Unknown;
			}
		}
		public static NetworkReachability internetReachability =>
			NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; } = true;

		// Quit() sends OnApplicationQuit and raises the flag and the event; the host (player) stops its frame loop
		public static bool isQuitting { get; private set; }
		public static event Action quitting;
		public static void Quit()
		{
			if (isQuitting) return;
			isQuitting = true;
			Engine.onApplication("OnApplicationQuit", null);
			PlayerPrefs.Save();
			quitting?.Invoke();
		}
		// for Engine.Reset / tests: run again after a Quit
		public static void ResetQuit() { isQuitting = false; }

		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
	}
}
