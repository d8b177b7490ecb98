/*
 * Drives a check screen that needs the _potalRoot object: without it, Start loads Potal and routes
 * back here, otherwise it opens a banner. Buttons call luckyShare, OpenInterstitial and gotoNext.
 * The share callback only records the result, and Update shows it later.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
public class CHK_SCENE1 : MonoBehaviour
{

    int _checkSwResult;
    float _SwTimer;
    SWorker.SocialWorkerResult _SwResult;

    // Use this for initialization
	void Start ()
	{
		string st = _AdSelectManager.Instance.ToString();
		Utility.LOG("start:" + st);
		if(null == GameObject.Find("_potalRoot")) {
			SceneManager.LoadScene("Potal");
			PotalScript.Instance.changeScene( "CHK_SCENE1", Color.white, string.Empty, true );
		} else {
			_AdSelectManager.Instance.openBanner(gameObject);
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		// The share callback sets 7; once more than 2 seconds of frame time pass, the flag resets
		// so the text is written only once.
		if(_checkSwResult == 7 ) {
			_SwTimer += Time.deltaTime;
			if(2.0f < _SwTimer ) {
				_checkSwResult = 0;
				if( _SwResult == SWorker.SocialWorkerResult.Success ) {
					GameObject.Find("Text").GetComponent<Text>().text = "SWorker.SocialWorkerResult.Suucess";
				} else if( _SwResult == SWorker.SocialWorkerResult.Cancel ) {
					GameObject.Find("Text").GetComponent<Text>().text = "SWorker.SocialWorkerResult.Cancel";
				} else {
					GameObject.Find("Text").GetComponent<Text>().text = "SWorker.SocialWorkerResult.Error";
				}
			}
		}
	}
	
	public void luckyShare( string serviceType )
	{
		string[] tb_lucky_share = Utility.LOAD_LINE( __localizeCommon.FILENAME_xlsx_lucky_share );
		// Uses item 1 of the loaded lines as the message, turning each [R] into a line break.
		string share_msg = Utility.LIST_ITEM(tb_lucky_share, 1).Replace("[R]", "\n");
		PotalScript.Instance.shareWithScreenShot( serviceType, share_msg, __localizeCommonAd.storeURL, string.Empty, (SWorker.SocialWorkerResult result) =>
		{
			_checkSwResult = 7;
			_SwTimer = 0.0f;
			_SwResult = result;
		});
	}
	
	public void gotoNext()
	{
		_AdSelectManager.Instance.forceClose();
		PotalScript.Instance.changeScene( "CHK_SCENE1", Color.red, string.Empty, true );
	}
	
	public void OpenInterstitial()
	{
		_AdSelectManager.Instance.openInterstitial(gameObject);
	}
}
