/*
 * Holds build-wide static flags that pick the target store and platform, and derives feature
 * switches from them, such as whether an in-app shop, ads or reward ads exist. The derived flags
 * are computed once, when the type is initialized. It also reads the Android SDK level through the
 * Java bridge and caches it.
 */
using UnityEngine;

public class Platform : Object
{
	public static bool amazonAppstore = false;
	public static bool amazonUnderground = false;
	/// <summary>
	/// Static initializers run in declaration order, so derived flags must stay below the flags
	/// they read. Changing a base flag at runtime does not recompute them.
	/// </summary>
	public static bool amazon = amazonAppstore || amazonUnderground;

	public static bool androidAppsClub = false;
	public static bool androidLeTang = false;
	public static bool androidXiaomi = false;
	public static bool android = true;
	/// <summary>
	/// True only when neither Amazon nor either alternative Android store is selected. With the
	/// values above, amazon is false, so google is true.
	/// </summary>
	public static bool google = !amazon && !androidAppsClub && !androidLeTang;

	public static bool winStore = false;
	public static bool winPhone = false;
	public static bool winStandalone = false;

	public static bool iOS = false;

	public static bool macOsStandalone = false;
	public static bool linuxStandalone = false;
	public static bool steam = false;

	public static bool keyboardAvailable
	{
		get
		{
			return false;
		}
	}

	public static bool mouseAvailable
	{
		get
		{
			return Input.mousePresent;
		}
	}

	public static bool noIAPshop = amazonUnderground || androidAppsClub || androidLeTang;
	public static bool noAds = amazonUnderground || androidAppsClub || androidLeTang || steam || macOsStandalone;
	public static bool noRewardAds = amazonUnderground || androidAppsClub || androidLeTang || steam || macOsStandalone;
	public static bool useReignIAP = amazonAppstore || winStore || winPhone;

	public static bool testScreenshotsActive = false;
	public static bool testScreenshotsMobilesScale = testScreenshotsActive;
	public static bool testScreenshotsNoTripHours = testScreenshotsActive;

	public  static bool testVersionWithoutSaves = false;

	/// <summary>
	/// -1 means the level has not been read yet. Real SDK levels are positive, so -1 cannot be
	/// mistaken for one.
	/// </summary>
	protected static int androidVersionCached = -1;

	public static string str0xA0 = "\u00A0";

	/// <summary>
	/// The first call reads SDK_INT through AndroidJavaClass, which the using block disposes; later
	/// calls return the cached value. It needs the Android Java runtime, so it only works on
	/// Android.
	/// </summary>
	public static int GetAndroidVersion()
	{
		if (androidVersionCached != -1) {
			return androidVersionCached;
		}
		using (var version = new AndroidJavaClass("android.os.Build$VERSION"))
		{
			int sdkInt = version.GetStatic<int>("SDK_INT");
			androidVersionCached = sdkInt;
			return sdkInt;
		}
	}
}
