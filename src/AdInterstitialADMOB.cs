/*
 * Loads a Google Mobile Ads interstitial and shows it as soon as it loads. Closing the ad reports
 * success. A load failure or leaving the app reports error. All three paths first set the screen
 * back to LandscapeLeft.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using GoogleMobileAds.Api;

public class AdInterstitialADMOB: _Ad_Interface
{
	InterstitialAd AD = null;

	public AdInterstitialADMOB(GameObject parent, string spotId
		, UnityEngine.Events.UnityAction<_Ad_Interface> success
		, UnityEngine.Events.UnityAction<_Ad_Interface> error)
	{
		AD = new InterstitialAd (_ADspotID.ADMOBunitIDInterstitial);

		AD.OnAdClosed += (object sender, System.EventArgs args)
			=>{ 
				Screen.orientation = ScreenOrientation.LandscapeLeft;
				success(this);
		} ;

		AD.OnAdFailedToLoad += (object sender, AdFailedToLoadEventArgs args) 
			=> {
				Screen.orientation = ScreenOrientation.LandscapeLeft;
				error(this);
			};

		AD.OnAdLeavingApplication += (object sender, System.EventArgs args) 
			=> {
				Screen.orientation = ScreenOrientation.LandscapeLeft;	
				error(this);
			};
		


		AD.OnAdLoaded += (object sender, System.EventArgs args) => { 
			// Because the ad is shown from OnAdLoaded, success arrives only after the user closes
			// the ad, not when it loads.
			AD.Show(); 
		};

		AdRequest request = new AdRequest.Builder()
			.AddTestDevice("SIMULATOR")
			.AddTestDevice(__localizeCommonAd.NORRETRA_TEST_DEVICE)
			.Build();

		AD.LoadAd (request);
	}
	public override void destroyAd()
	{
		AD.Destroy ();
		AD = null;
	}

	public override int getWidth(){
		// The interstitial covers the whole screen, so its size is the screen size.
		return Screen.width;
	}
	public override int getHeight(){
		return Screen.height;
	}
}
