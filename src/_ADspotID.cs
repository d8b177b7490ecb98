/*
 * 広告枠・計測のID（値は仮のもので、本物のキーではない）。
 */
public static class _ADspotID
{
	/// <summary>
	/// Passed by _AdSelectManager to the AdMob banner and interstitial.
	/// </summary>
	public const string ADMOBunitIDBanner = "ca-app-pub-0000000000000000/0000000001";
	public const string ADMOBunitIDInterstitial = "ca-app-pub-0000000000000000/0000000002";
	/// <summary>
	/// Passed to AppLovinWrapper.init the first time the ad manager is used.
	/// </summary>
	public const string AppLovinSdkKey = "APPLOVIN_SDK_KEY";
	public const string AdjustEventToken = "ADJUST_EVENT_TOKEN";
}
