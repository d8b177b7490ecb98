/*
 * Wraps a Google Mobile Ads banner for the shared ad interface. The constructor creates a centered
 * medium-rectangle banner, shows it and starts loading it, then reports the result through the
 * success or error callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using GoogleMobileAds.Api;

public class AdBannerADMOB: _Ad_Interface
{
	BannerView AD = null;

	AdSize _ADsize = AdSize.MediumRectangle;

	// -------

	public AdBannerADMOB(GameObject parent, string spotId 
		, UnityEngine.Events.UnityAction<_Ad_Interface> success
		, UnityEngine.Events.UnityAction<_Ad_Interface> error)
	{
		AD = new BannerView (spotId, _ADsize, AdPosition.Center);

		AD.OnAdLoaded += (object o, System.EventArgs a) => { 
			success(this);	
		};

		AD.OnAdFailedToLoad += (object sender, AdFailedToLoadEventArgs args) => {
			error(this);	
		};

		AD.Show ();

		AdRequest request = new AdRequest.Builder()
			.AddTestDevice("SIMULATOR")
			.AddTestDevice(__localizeCommonAd.NORRETRA_TEST_DEVICE)
			.Build();

		
		AD.LoadAd (request);
	}
	public override void destroyAd()
	{
		AD.Hide ();
		AD.Destroy ();
		AD = null;
	}

	public override int getWidth(){
		// AdSize.MediumRectangle is 300 by 250, so a screen scale of 2 gives 600 here; the cast to
		// int drops any fraction.
		float scl = _AdSupport.getScreenScale ();
		return (int)(_ADsize.Width*scl);
	}
	public override int getHeight(){
		float scl = _AdSupport.getScreenScale ();
		return (int)(_ADsize.Height*scl);
	}
}
