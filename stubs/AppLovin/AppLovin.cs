// Stand-in for the AppLovin SDK's static AppLovin class: not the SDK, just enough for the scripts to run.
// No ad network: loads succeed with a blank ad and shows end at once. Every event goes, at the next frame, to the
// listener object by GameObject.Find(name).SendMessage("onAppLovinEventReceived", eventName).
using System;
using UnityEngine;

public static class AppLovin
{
	static string listenerName;
	static bool interstitialLoaded;
	static bool rewardedLoaded;

	public static string SdkKey { get; private set; }
	public static bool Initialized { get; private set; }

	public static void SetSdkKey(string sdkKey)
	{
		SdkKey = sdkKey;
	}

	public static void InitializeSdk()
	{
		Initialized = true;
	}

	public static void SetUnityAdListener(string gameObjectName)
	{
		listenerName = gameObjectName;
	}

	public static void PreloadInterstitial()
	{
		Send(() => interstitialLoaded = true, "LOADEDINTER");
	}

	public static bool HasPreloadedInterstitial()
	{
		return interstitialLoaded;
	}

	public static void ShowInterstitial()
	{
		interstitialLoaded = false;
		Send(null, "DISPLAYEDINTER", "HIDDENINTER");
	}

	public static bool IsIncentInterstitialReady(string zoneId = null)
	{
		return rewardedLoaded;
	}

	public static void LoadRewardedInterstitial(string zoneId = null)
	{
		Send(() => rewardedLoaded = true, "LOADEDREWARDED");
	}

	// The blank video is watched to the end, so the reward is approved.
	public static void ShowRewardedInterstitial()
	{
		rewardedLoaded = false;
		Send(null, "DISPLAYEDINTER", "REWARDAPPROVEDINFO", "HIDDENINTER");
	}

	static void Send(Action before, params string[] events)
	{
		EngineHost.Later(() =>
		{
			if (before != null)
			{
				before();
			}
			GameObject listener = listenerName == null ? null : GameObject.Find(listenerName);
			if (listener == null)
			{
				return;
			}
			foreach (string ev in events)
			{
				listener.SendMessage("onAppLovinEventReceived", ev);
			}
		});
	}
}
