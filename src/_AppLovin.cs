/*
 * Drives AppLovin ads in two ways. AppLovinListener turns the plugin's event strings into the
 * success, error and ready callbacks of the ad last passed to setListener. AppLovinNative requests
 * a native ad description over HTTP and parses its XML into URLs. It then requests the impression
 * URL and builds a clickable image or looping video under the object named panel. The
 * AppLovinNativeAsync component runs these downloads as coroutines and reports results through the
 * callbacks stored on it.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;
using GoogleMobileAds.Api;


public class AppLovinListener: MonoBehaviour {
	UnityEngine.Events.UnityAction<_Ad_Interface> _videoSuccess;
	UnityEngine.Events.UnityAction<_Ad_Interface> _videoError;
	UnityEngine.Events.UnityAction _videoReady;
	/// <summary>
	/// Set when a reward is approved, so the later hide event of the same ad doesn't also report an
	/// error; setListener clears it for each new ad.
	/// </summary>
	bool _approved;

	AppLovinWrapper applovinWrapper;

	
	public void setListener(AppLovinWrapper applovinWrapper
		, UnityEngine.Events.UnityAction<_Ad_Interface> success
		, UnityEngine.Events.UnityAction<_Ad_Interface> error
		, UnityEngine.Events.UnityAction ready)
	{
		this.applovinWrapper = applovinWrapper;
		_videoSuccess = success;
		_videoError = error;
		_videoReady = ready;
		_approved = false;
	}
		
	/// <summary>
	/// Handles event strings the plugin delivers to the GameObject registered through
	/// SetUnityAdListener. Matching uses Contains, and only some branches return, so one event can
	/// pass through several checks.
	/// </summary>
	void onAppLovinEventReceived( string ev )
	{
			Debug.Log( "★:" + ev );
		// Reads _isReward from the wrapper given to setListener, so setListener must run before
		// any event arrives, or this throws NullReferenceException.
		if (applovinWrapper._isReward) {
		
			// 広告を見続けると報酬がもらえるやつ
			if (ev.Contains ("REWARDAPPROVEDINFO")) {
				_approved = true;
				_videoSuccess (applovinWrapper);
				return;
			}

			// A rewarded ad that is hidden before any approval event reports error; once it is
			// approved, the hide is ignored.
			if (ev.Contains ("HIDDENINTER") && !_approved) {
				_videoError (applovinWrapper);
			}

			if (ev.Contains ("LOADREWARDEDFAILED")) {
				_videoError (applovinWrapper);
				return;
			}

			if (ev.Contains ("LOADEDREWARDED")) {
				// This is the ready callback from AppLovinWrapper: a show call if the ad was still
				// loading, or a no-op if it was shown at once.
				_videoReady ();	
			}


		} else {
			// 広告が消化されてたら進む
			if (ev.Contains ("HIDDENINTER")) {
				_videoSuccess (applovinWrapper);
			}

			// 広告がロードされない
			if (ev.Contains ("LOADINTERFAILED")) {
				_videoError (applovinWrapper);
				return;
			}

			// 広告がロードされた
			if (ev.Contains ("LOADEDINTER")) {		
				_videoReady ();		
			}
		}
	}
}



public class AppLovinNative: _Ad_Interface{
	GameObject _AppLovinNativeGameObject = null;
	AdSize _ADsize = AdSize.MediumRectangle;

	/// <summary>
	/// A type of 1 builds a video ad; any other value builds an image ad.
	/// </summary>
	public AppLovinNative(GameObject parent
		, UnityEngine.Events.UnityAction<_Ad_Interface> success
		, UnityEngine.Events.UnityAction<_Ad_Interface> error
		, int type
		){

		var panel = GameObject.Find ("panel");
		// Without a panel object, the constructor returns before any request, and neither callback
		// is ever called.
		if (null == panel) {
			return;
		}


		var _appLovin = Utility.GameobjectFindOrNew ("_ApplovinNative");
		var _appLovinComponent = Utility.ComponentFindOrNew<AppLovinNativeAsync> (_appLovin);

		// These are set before getXML because the coroutines report through _success and _error on
		// the component, not through the constructor's arguments.
		_appLovinComponent.parent = this;
		_appLovinComponent._success = success;
		_appLovinComponent._error = error;
		_appLovinComponent.getXML( 
			(xml)=>{
                try
                {
                    var setting = xmlParse(xml);
                    // Indexes follow xmlParse's order: 0 image, 1 action, 2 impression, 3
                    // completion, 4 optout, 5 video. The action and impression URLs are required
                    // for both ad types.
                    if (string.IsNullOrEmpty(setting[1]) || string.IsNullOrEmpty(setting[2]))
                    {
                        _appLovinComponent._error(_appLovinComponent.parent);
                        return;
                    }

                    if (1 == type)
                    {
                        if (string.IsNullOrEmpty(setting[5]))
                        {
                            _appLovinComponent._error(_appLovinComponent.parent);
                            return;
                        }


                        // Requests the impression tracker URL; the response is not read.
                        _appLovinComponent.accessUrl(setting[2]);


                        var _appLovinNativeGameObject = Utility.GameobjectFindOrNew("_AppLovinNativeGameObject");
                        var _appLovinNativeGameObjectBt = Utility.ComponentFindOrNew<UnityEngine.UI.Button>(_appLovinNativeGameObject);
                        var _appLovinNativeGameObjectImg = Utility.ComponentFindOrNew<UnityEngine.UI.RawImage>(_appLovinNativeGameObject);
                        var _appLovinNativeGameObjectMov = Utility.ComponentFindOrNew<UnityEngine.Video.VideoPlayer>(_appLovinNativeGameObject);
                        _appLovinNativeGameObject.transform.SetParent(panel.transform);
                        _appLovinNativeGameObject.SetActive(false);

                        _AppLovinNativeGameObject = _appLovinNativeGameObject;
                        // Plays setting[5], the video URL; a click opens setting[1], the action
                        // URL. The object stays inactive until the coroutine activates it.
                        _appLovinComponent.getVideoFromURL(_AppLovinNativeGameObject, setting[5], setting[1]);

                    }
                    else
                    {						
                        if (string.IsNullOrEmpty(setting[0]))
                        {
                            _appLovinComponent._error(_appLovinComponent.parent);
                            return;
                        }

                        _appLovinComponent.accessUrl(setting[2]);


                        var _appLovinNativeGameObject = Utility.GameobjectFindOrNew("_AppLovinNativeGameObject");
                        var _appLovinNativeGameObjectBt = Utility.ComponentFindOrNew<UnityEngine.UI.Button>(_appLovinNativeGameObject);
                        var _appLovinNativeGameObjectImg = Utility.ComponentFindOrNew<UnityEngine.UI.Image>(_appLovinNativeGameObject);
                        _appLovinNativeGameObject.transform.SetParent(panel.transform);
                        _appLovinNativeGameObject.SetActive(false);

                        _AppLovinNativeGameObject = _appLovinNativeGameObject;
                        _appLovinComponent.getImageFromURL(_AppLovinNativeGameObject, setting[0], setting[1]);

                    }
                }
                catch (Exception)
                {
                    // xmlParse rethrows any parse problem as an Exception, so malformed XML ends
                    // up here and reports error.
                    _appLovinComponent._error(_appLovinComponent.parent);
                }
			});
	}

	public static void init()
	{
		/* AppLovin SDKの初期化が必要な場合はココ */
	}
	public override void destroyAd()
	{
		if (null != _AppLovinNativeGameObject) {
			var video = _AppLovinNativeGameObject.GetComponent<UnityEngine.Video.VideoPlayer>();
			if (null != video) {
				// Frees the RenderTexture created when the video was prepared; destroying the
				// GameObject alone does not release it.
				UnityEngine.Object.Destroy (video.targetTexture);
			}
			UnityEngine.Object.Destroy (_AppLovinNativeGameObject);
			_AppLovinNativeGameObject = null;
		}
	}

	public override int getWidth(){
		float scl = _AdSupport.getScreenScale ();
		// Falls back to the scaled 300 by 250 medium rectangle until an ad object with a Button
		// and a RectTransform exists.
		int	w = (int)(_ADsize.Width*scl);

		if (null == _AppLovinNativeGameObject) {
			return w;
		}
		var _appLovinNativeGameObjectBt = _AppLovinNativeGameObject.GetComponent<UnityEngine.UI.Button>();
		if (null == _appLovinNativeGameObjectBt) {
			return w;
		}

		var rt = _appLovinNativeGameObjectBt.GetComponent<RectTransform>();
		if (null == rt) {
			return w;
		}

		// Returns the fitted size set by the download coroutines. For a video that is not prepared
		// yet, sizeDelta is still (0, 0), so this returns 0.
		return (int)(rt.sizeDelta.x);
	}

	public override int getHeight(){
		float scl = _AdSupport.getScreenScale ();
		int	h = (int)(_ADsize.Height*scl);

		if (null == _AppLovinNativeGameObject) {
			return h;
		}

		var _appLovinNativeGameObjectBt = _AppLovinNativeGameObject.GetComponent<UnityEngine.UI.Button>();
		if (null == _appLovinNativeGameObjectBt) {
			return h;
		}

		var rt = _appLovinNativeGameObjectBt.GetComponent<RectTransform>();
		if (null == rt) {
			return h;
		}

		return (int)(rt.sizeDelta.y);
	}

	/// <summary>
	/// Parses an ad XML document into six strings in a fixed order: image, action, impression,
	/// completion, optout and video URL. A missing node leaves its slot empty. Text that is not
	/// XML, or a Tracker without a type attribute, throws an Exception with the message not xml.
	/// </summary>
	public string[] xmlParse(string text){

		var getImageUrl = string.Empty;
		var getAction = string.Empty;
		var getImpression = string.Empty;
		var getCompletion = string.Empty;
		var getOptout = string.Empty;
		var getVideoUrl = string.Empty;

        try
        {

            var xml = new System.Xml.XmlDocument();
            // A null resolver keeps Load from fetching any external DTD or entity named in the
            // response.
            xml.XmlResolver = null;
            xml.Load(new System.IO.StringReader(text));
            var nodeList = xml.DocumentElement;
			try{
				// Paths are relative to the root element. When the node is absent,
				// SelectSingleNode returns null, reading InnerText throws, and the catch stores an
				// empty string.
				getVideoUrl = nodeList.SelectSingleNode ("Ad/Assets/Video").InnerText;		
			}catch{
				getVideoUrl = string.Empty;
			}
			try{
				getImageUrl = nodeList.SelectSingleNode ("Ad/Assets/Image").InnerText;
			}catch{
				getImageUrl = string.Empty;
			}
			try{
				getAction = nodeList.SelectSingleNode ("Ad/Actions/Action").InnerText;
			}catch{
				getAction = string.Empty;
			}

			var Trackers = nodeList.SelectNodes ("Ad/Trackers/Tracker");
			// If several trackers share a type, the last one wins; any type other than the three
			// below is skipped.
			for(var j = 0; j < Trackers.Count; j++){
				var Tracker = Trackers.Item (j);
				var type = Tracker.Attributes.GetNamedItem ("type").Value;
				if (type.Equals ("impression")) {
					getImpression = Tracker.InnerText;	
				}
				if (type.Equals ("completion")) {
					getCompletion = Tracker.InnerText;	
				}
				if (type.Equals ("optout")) {
					getOptout = Tracker.InnerText;	
				}
			}

		}
		catch (Exception) {
			throw new Exception ("not xml");
		}

		return new string[]{getImageUrl, getAction, getImpression, getCompletion, getOptout, getVideoUrl};
	}

	// ロックオブジェクト
	static object sync = new object ();

	// --------------------------------------------------------------------
	// AppLovin　Nativeの画像構成方式
	// --------------------------------------------------------------------
	public class AppLovinNativeAsync: MonoBehaviour {
		public _Ad_Interface parent;

		public UnityEngine.Events.UnityAction<_Ad_Interface> _success;
		public UnityEngine.Events.UnityAction<_Ad_Interface> _error;
		
		// 雛形を取得する
		public void getXML(UnityEngine.Events.UnityAction<string> onResult)
		{
			// onResult receives the response body only on success; on a request error, _error is
			// called and onResult is not.
			StartCoroutine (_getXML (onResult));
		}

		IEnumerator _getXML( UnityEngine.Events.UnityAction<string> onResult ) {

			string model = WWW.EscapeURL(SystemInfo.deviceModel);
			var host = "https://a.applovin.com/ad";
			var sdkKey = "sdk_key=YOUR_APPLOVIN_SDK_KEY";
			var bundle = "package_name="+localizeText.BUNDLE_ID;
			var def = "format=nast&size=NATIVE&network=mobile&dnt=0";
			var os = "android";
			var platform = "platform=android&model="+model+"&brand=apple&os="+os;
			var url = host + "?" + sdkKey + "&" + bundle + "&" + def + "&" + platform + "&accept=video&orientation_lock=portrait";
			Debug.Log ("applovin _getXML:"+host);
			// The using block disposes the request when the coroutine finishes or leaves through
			// yield break.
			using (WWW www = new WWW(url)) {
				yield return www;				
                if (!string.IsNullOrEmpty( www.error ) ) {
					_error(parent);
					yield break;
				}
				onResult (www.text);
			}
		}



		public void accessUrl(string url ){
			StartCoroutine (_accessUrl (url));
		}
		IEnumerator _accessUrl(string url) {			
			// Yields until the request completes and then disposes it, without checking its error
			// or its body.
			using (WWW www = new WWW(url)) {
				yield return www;
			}
		}




		public void getImageFromURL(GameObject appLovinNativeGameObject, string imageUrl, string actionUrl){
			StartCoroutine (_getImageFromURL (appLovinNativeGameObject, imageUrl, actionUrl));
		}

		IEnumerator _getImageFromURL(GameObject appLovinNativeGameObject, string imageUrl, string actionUrl) {			
			using (WWW www = new WWW(imageUrl)) {
				yield return www;

				if (!string.IsNullOrEmpty( www.error ) ) {
					_error(parent);
					yield break;
				}
				var tex = www.texture;
				appLovinNativeGameObject.SetActive(true);
				// Fits the texture into half the screen and keeps its aspect ratio. On a 1080 by
				// 1920 screen, a 600 by 500 image gives sx 0.9 and sy 1.92; the smaller value,
				// 0.9, is used, so the ad becomes 540 by 450.
				var sw = Screen.width * 0.5f;
				var sh = Screen.height * 0.5f;
				var sx = sw / tex.width;
				var sy = sh / tex.height;
				var ss = sx < sy ? sx: sy;
				var rt = appLovinNativeGameObject.GetComponent<RectTransform>();
				rt.sizeDelta = new Vector2( tex.width*ss,tex.height*ss);
				rt.localPosition = Vector3.zero;

				var image = appLovinNativeGameObject.GetComponent<Image>();
				image.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
				var button = appLovinNativeGameObject.GetComponent<Button>();
				button.onClick.AddListener(()=>{
					Application.OpenURL(actionUrl); 
				});
							
				_success(parent);

			}



		}



		// 動画 from URL
		public void getVideoFromURL(GameObject appLovinNativeGameObject, string videoUrl, string actionUrl){
			StartCoroutine (_getVideoFromURL (appLovinNativeGameObject, videoUrl, actionUrl));
		}

		IEnumerator _getVideoFromURL(GameObject appLovinNativeGameObject, string videoUrl, string actionUrl) {			
			appLovinNativeGameObject.SetActive(true);
			var rt = appLovinNativeGameObject.GetComponent<RectTransform>();
			// A zero size keeps the video invisible until comp sets its real dimensions.
			rt.sizeDelta = new Vector2( 0,0 );
			rt.localPosition = Vector3.zero;

			var video = appLovinNativeGameObject.GetComponent<UnityEngine.Video.VideoPlayer>();

			UnityEngine.Video.VideoPlayer.EventHandler comp = ( UnityEngine.Video.VideoPlayer source ) => {				
				lock (sync) {

					// The texture size is known here because preparation has finished. The
					// RenderTexture takes that exact size and has no depth buffer.
					var vw = video.texture.width;
					var vh = video.texture.height;

					var rtexture = new RenderTexture(	vw, vh, 0);				
		
					video.targetTexture = rtexture;
					var sw = Screen.width * 0.5f;
					var sh = Screen.height * 0.5f;
					var sx = sw / vw;
					var sy = sh / vh;
					// This uses the same half-screen fit as images. A 1280 by 720 video on a 1080
					// by 1920 screen gives sx 0.421875 and sy about 1.33, so it becomes 540 by
					// about 304.
					var ss = sx < sy ? sx: sy;
					rt.sizeDelta = new Vector2( vw*ss,vh*ss);
					rt.localPosition = Vector3.zero;
					var button = appLovinNativeGameObject.GetComponent<Button>();
					button.onClick.AddListener(()=>{
						Application.OpenURL(actionUrl); 
					});

					var rawimage = appLovinNativeGameObject.GetComponent<RawImage>();		
					rawimage.texture = rtexture;
					video.Play();					
					_success(parent);
				}
			};

			bool failed = false;
			UnityEngine.Video.VideoPlayer.ErrorEventHandler error=( UnityEngine.Video.VideoPlayer source, string message ) => {				
				lock (sync) {
					// Lets the timeout check below see that error was already reported, so _error
					// is not called twice.
					failed = true;
					_error(parent);
				}
			};



			lock (sync) {
				video.prepareCompleted += comp;
				video.errorReceived += error;
			}

			video.renderMode = UnityEngine.Video.VideoRenderMode.RenderTexture;
			video.url = videoUrl;
			video.audioOutputMode = UnityEngine.Video.VideoAudioOutputMode.Direct;
			// Audio track 0 is muted when the BGM volume is zero or below: a volume of 0 mutes it,
			// and 0.5 plays sound.
			video.SetDirectAudioMute (0, 0 >= _Global.Instance.getBgmVolume ());
			video.isLooping = true;
			video.aspectRatio = VideoAspectRatio.NoScaling;

			// An already prepared player runs comp at once; otherwise Prepare starts loading, and
			// prepareCompleted runs comp later.
			if (video.isPrepared) {
				comp (video);
			} else {
				video.Prepare();
			}

			// If playback has not started after 2 seconds, the handlers are removed and an error
			// is reported, unless the error handler has already reported one.
			yield return new WaitForSeconds(2.0f);

			if (!video.isPlaying) {
				lock (sync) {
					video.prepareCompleted -= comp;
					video.errorReceived -= error;
					video.Stop();
					if (!failed) {
						_error(parent);
					}

				}
			}
			yield return 0;
		}

	}

}
