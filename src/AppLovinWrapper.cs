/*
 * Shows an AppLovin interstitial at construction, either rewarded or plain. It attaches an
 * AppLovinListener to the GameController object and registers that object with the plugin. If an
 * ad is already loaded, it shows it at once; otherwise it starts a load and gives the listener a
 * ready callback that shows the ad when loading finishes.
 */
using UnityEngine;


public class AppLovinWrapper: _Ad_Interface
{
	AppLovinListener _listener = null;

	public bool _isReward;

	public AppLovinWrapper(bool reward, GameObject parent
		, UnityEngine.Events.UnityAction<_Ad_Interface> success
		, UnityEngine.Events.UnityAction<_Ad_Interface> error)
	{
		// Listenerの準備
		_isReward = reward;
		// A GameObject named GameController must exist; if it doesn't, controller is null and the
		// next line throws NullReferenceException.
		var controller = GameObject.Find("GameController");
		AppLovin.SetUnityAdListener (controller.name);
		_listener = controller.GetComponent<AppLovinListener>();
		if (null == _listener)
		{
			_listener = controller.AddComponent<AppLovinListener>();				
		}

		// リワードの時
		if (reward) {
			// Interstitialの準備
			if (AppLovin.IsIncentInterstitialReady (null)) {
				_listener.setListener (this, success, error, ()=>{});
				AppLovin.ShowRewardedInterstitial ();					
			} else {
				_listener.setListener (
					this
					, success
					, error
					, ()=>{
						AppLovin.ShowRewardedInterstitial ();
					});
				AppLovin.LoadRewardedInterstitial (null);
			}
		} else {
			// インステートの準備
			if (AppLovin.HasPreloadedInterstitial( ) ) {
				_listener.setListener (this, success, error, ()=>{});
				AppLovin.ShowInterstitial ();
			} else {
				_listener.setListener (
					this
					, success
					, error
					, ()=>{
						AppLovin.ShowInterstitial ();
					});

				AppLovin.PreloadInterstitial ();
			}
		}

	}

	public static void init(string spotId)
	{
		AppLovin.SetSdkKey(spotId);
	    AppLovin.InitializeSdk();
	    // Preloading here lets a later non-reward wrapper take the HasPreloadedInterstitial branch
	    // and show at once.
	    AppLovin.PreloadInterstitial();
	}
	public override void destroyAd()
	{
	}

	public override int getWidth(){
		return Screen.width;
	}
	public override int getHeight(){
		return Screen.height;
	}
}
