/*
 * Opens the app-exit confirmation popup, instantiating it from the prefab only when no object
 * named __AppEndPopup exists yet. Child objects are indexed by name to find the message text and
 * the two buttons. The button handlers are replaced on every open, so repeated calls don't stack
 * callbacks.
 */
using System.Collections.Generic;
using UnityEngine;
using GoogleMobileAds.Api;
using UnityEngine.UI;

public class CommonMenuScript: MonoBehaviour
{
    static void childEnumeration(ref Dictionary<string, GameObject> dic, GameObject O){
		// Dictionary.Add throws ArgumentException on a repeated key, so every object in the popup
		// hierarchy must have a unique name.
		dic.Add( O.name, O );
		var T = O.transform;
		for (var i = 0; i < T.childCount; i++) {
			var ct = T.GetChild (i);
			childEnumeration (ref dic, ct.gameObject);
		}
	}


	// app end popup
	public static void openAppEndPopup(GameObject appEndPopup, UnityEngine.Events.UnityAction OK, UnityEngine.Events.UnityAction NG){
		var _appEnd = GameObject.Find ("__AppEndPopup");
		if (null == _appEnd)
		{
			// popup instantiate
			_appEnd = Instantiate(appEndPopup);
			// Renaming the instance is what lets the Find above reuse it on the next open.
			_appEnd.name = "__AppEndPopup";
		}

		Dictionary<string, GameObject> dic = new Dictionary<string, GameObject>();
		childEnumeration (ref dic, _appEnd.gameObject);


		var message = dic["Text"].GetComponent<Text> ();
		message.text = localizeText.END_MESSAGE;

		var _btnY = dic ["ButtonYes"];
		var _btnN = dic ["ButtonNo"];

		if (null != _btnY) {
			var _btnYScr = _btnY.GetComponent<UnityEngine.UI.Button> ();
			_btnYScr.onClick.RemoveAllListeners ();
			_btnYScr.onClick.AddListener (OK);

			// This is added after OK, so the caller's action runs before the Animator's open flag
			// is cleared to close the popup.
			_btnYScr.onClick.AddListener (()=>{
				_appEnd.GetComponent<Animator>().SetBool("open", false );
			});
		}


		if (null != _btnN) {
			var _btnNScr = _btnN.GetComponent<UnityEngine.UI.Button> ();
			_btnNScr.onClick.RemoveAllListeners ();
			_btnNScr.onClick.AddListener (NG);

			_btnNScr.onClick.AddListener (()=>{
				_appEnd.GetComponent<Animator>().SetBool("open", false );
			});

		}
		_appEnd.GetComponent<Animator>().SetBool("open", true );
	}
}
