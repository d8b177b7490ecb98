/*
 * Holds the app at startup until the Android expansion (OBB) files are present. Update runs
 * checkOBB through a small state machine. When the check fails, it shows a dialog and waits in
 * state 2 until the dialog's button calls callFetchOBB. That starts the download and switches to
 * polling every frame, with an error text shown while storage is unavailable or the files are
 * still missing. Once the check passes, the canvas is hidden and, one frame later, callFirstScene
 * hands control to PotalScript, loading the Potal scene first if its root object is absent.
 * OnApplicationPause restarts the check when the app resumes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class EntryScript : MonoBehaviour
{
    /// <summary>
    /// Static, so once the check passes it stays true for the rest of the process and any later
    /// instance skips the check.
    /// </summary>
    private static bool _isObbExist = false;
    private bool _wakeUp = false;
    static public void callFirstScene(string firstScene)
    {
        GameObject potal = GameObject.Find("_potalRoot");
        if (null == potal)
        {
            SceneManager.LoadScene("Potal");
        }

        // Requests for the Potal or entryScene scenes are turned into start, so this method never
        // asks PotalScript to change to either of them.
        firstScene = firstScene.Equals("Potal") ? "start" : firstScene;
        firstScene = firstScene.Equals("entryScene") ? "start" : firstScene;

        PotalScript.Instance.changeScene(firstScene);
    }

    public static bool getIsObbExist()
    {
        return _isObbExist;
    }

    /// <summary>
    /// Returns 1 when not on Android or when the main OBB path is found, -1 when no expansion path
    /// is available, and 0 when the main OBB is missing.
    /// </summary>
    private int checkOBB()
    {
        if (!GooglePlayDownloader.RunningOnAndroid())
        {
            return 1;
        }

        string expPath = GooglePlayDownloader.GetExpansionFilePath();

        Utility.LOG("DownloadObb:GetExpansionFilePath:" + expPath);
        if (expPath == null)
        {
            return -1;
        }
		
        string mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
        Utility.LOG("DownloadObb:GetMainOBBPath:" + mainPath);
        if (mainPath == null)
        {
            return 0;
        }

        return 1;
    }

    private void FetchOBB()
    {
        if (!GooglePlayDownloader.RunningOnAndroid())
        {
            return;
        }
        _isObbExist = false;
        string expPath = GooglePlayDownloader.GetExpansionFilePath();
        if (expPath == null)
        {
            return;
        }

        string mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
        string patchPath = GooglePlayDownloader.GetPatchOBBPath(expPath);

        // The download is started when either the main or the patch file has no path.
        if (mainPath == null || patchPath == null)
        {
            GooglePlayDownloader.FetchOBB();
        }
    }

    // Use this for initialization
    private int _checkState;
    void Awake()
    {
        _checkState = 1;
    }
    void OnApplicationPause(bool pauseStatus)
    { //ホームボタンから戻ったのを検知するためのもの
        if (!pauseStatus)
        {
            _checkState = 1;
        }
    }
    /// <summary>
    /// States: 1 runs the first check and shows the dialog, 2 waits for its button, 0 polls every
    /// frame, 99 starts the fetch. _wakeUp delays the scene change by one frame.
    /// </summary>
    void Update()
    {
        // On frames when _wakeUp is set, _isObbExist is already true, so placing this after the
        // return below would skip the scene change.
        if(_wakeUp)
        {
            _wakeUp = false;
            callFirstScene("start");
        }
        if (_isObbExist)
        {
            return;
        }

        // State 1 falls through to the state 0 poll in the same frame unless it shows the dialog.
        if (_checkState == 1)
        {
            _checkState = 0;

            int checkResult = checkOBB();

            if (checkResult != 1)
            {
                _canvas.SetActive(true);
                _displayText.text = localizeText.DL_CHECK;
                _buttonText.text = localizeText.DL_BUTTON_TEXT;
                _checkState = 2;
            }
        }
        // Off Android checkOBB returns 1, so the first frame lands here and sets _wakeUp, and the
        // next frame calls callFirstScene.
        if (_checkState == 0)
        {
            int checkResult = checkOBB();
            if (checkResult == 1)
            {
                _canvas.SetActive(false);
                _isObbExist = true;
                _wakeUp = true;
                _checkState = 0;
            }
            if (checkResult == -1)
            {
                _displayText.text = localizeText.STORAGE_ERROR;
                _checkState = 0;
            }
            if (checkResult == 0)
            {
                _displayText.text = localizeText.DOWNLOAD_ERROR;
                _checkState = 0;
            }
        }

        if (_checkState == 99)
        {
            FetchOBB();
            _checkState = 0;
        }
    }

    [SerializeField] public GameObject _canvas = null;
    [SerializeField] public Text _displayText = null;
    [SerializeField] public Text _buttonText = null;


    public void callFetchOBB()
    {
        _checkState = 99;
    }
}
