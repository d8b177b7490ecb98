// Stand-in for the Google mobile ads SDK (GoogleMobileAds.Api): not the SDK, just enough for the scripts to run.
// There is no ad network: LoadAd delivers a blank ad (OnAdLoaded at the next frame), or none while MobileAds.NoFill
// is set (OnAdFailedToLoad at the next frame); a shown interstitial is dismissed at the frame after (OnAdClosed), and
// a destroyed ad fires nothing more.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GoogleMobileAds.Api
{
	public static class MobileAds
	{
		// The stand-in's setting (not in the SDK): true = the network has no ad to fill a request.
		public static bool NoFill = false;
	}

	public class AdSize
	{
		public static readonly AdSize MediumRectangle = new AdSize(300, 250);

		public AdSize(int width, int height)
		{
			Width = width;
			Height = height;
		}

		public int Width { get; private set; }
		public int Height { get; private set; }
	}

	public enum AdPosition { Top, Bottom, TopLeft, TopRight, BottomLeft, BottomRight, Center }

	public class AdFailedToLoadEventArgs : EventArgs
	{
		public string Message { get; set; }
	}

	public class AdRequest
	{
		AdRequest(List<string> testDevices)
		{
			TestDevices = testDevices;
		}

		public List<string> TestDevices { get; private set; }

		public class Builder
		{
			readonly List<string> testDevices = new List<string>();

			public Builder AddTestDevice(string deviceId)
			{
				testDevices.Add(deviceId);
				return this;
			}

			public AdRequest Build()
			{
				return new AdRequest(new List<string>(testDevices));
			}
		}
	}

	public class BannerView
	{
		bool destroyed;

		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

		public BannerView(string adUnitId, AdSize adSize, AdPosition position)
		{
		}

		// True between Show and Hide/Destroy.
		public bool Visible { get; private set; }

		public void LoadAd(AdRequest request)
		{
			bool fill = !MobileAds.NoFill;
			EngineHost.Later(() =>
			{
				if (destroyed)
				{
					return;
				}
				if (fill && OnAdLoaded != null)
				{
					OnAdLoaded(this, EventArgs.Empty);
				}
				if (!fill && OnAdFailedToLoad != null)
				{
					OnAdFailedToLoad(this, new AdFailedToLoadEventArgs { Message = "No fill" });
				}
			});
		}

		public void Show()
		{
			Visible = !destroyed;
		}

		public void Hide()
		{
			Visible = false;
		}

		public void Destroy()
		{
			destroyed = true;
			Visible = false;
		}
	}

	public class InterstitialAd
	{
		bool loaded;
		bool destroyed;

		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
		public event EventHandler<EventArgs> OnAdClosed;
		public event EventHandler<EventArgs> OnAdLeavingApplication;

		public InterstitialAd(string adUnitId)
		{
		}

		public void LoadAd(AdRequest request)
		{
			bool fill = !MobileAds.NoFill;
			EngineHost.Later(() =>
			{
				if (destroyed)
				{
					return;
				}
				loaded = fill;
				if (fill && OnAdLoaded != null)
				{
					OnAdLoaded(this, EventArgs.Empty);
				}
				if (!fill && OnAdFailedToLoad != null)
				{
					OnAdFailedToLoad(this, new AdFailedToLoadEventArgs { Message = "No fill" });
				}
			});
		}

		// Shows a loaded ad, which the user dismisses at the next frame; an ad not loaded shows nothing.
		public void Show()
		{
			if (!loaded || destroyed)
			{
				return;
			}
			loaded = false;
			EngineHost.Later(() =>
			{
				if (!destroyed && OnAdClosed != null)
				{
					OnAdClosed(this, EventArgs.Empty);
				}
			});
		}

		public void Destroy()
		{
			destroyed = true;
		}
	}
}
