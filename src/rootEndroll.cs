/*
 * Shows the ending credits. Start stacks a black panel, a message panel and a last panel into the
 * scroll content, lays them out with endrollLayout, and then fills the message panel's three
 * images with random unlocked stills. The last panel depends on whether the actor's KOUKANDO
 * reached the threshold, and only the happy one loads a scene image. Update scrolls down a fixed
 * step each frame. A tap returns to top after zeroing all of the actor's progress and clearing the
 * current actor.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class rootEndroll : MonoBehaviour
{
    public GameObject _scrollView = null;
    public GameObject _scrollContent = null;

    public float _pos = 0f;
    public GameObject _unit = null;
    public GameObject _blackPanel = null;
    public GameObject _lastPanelHappy = null;
    public GameObject _lastPanelNormal = null;

    /// <summary>
    /// Filled by addMessagePanel with its Image1 to Image3 children and read later by
    /// loadImageUnitPanel.
    /// </summary>
    private List<GameObject> _imageGameobjectList = new List<GameObject>();

    private IEnumerator loadImageUnitPanel(List<GameObject> targetGO)
    {
        SenarioStepInfo SSI = _SenarioPlayer.Instance.getSenarioStepInfo();
        string actorName = SSI.actorName;

        //	キャラリストに対応する行を取得
        string[] list = Utility.LOAD_LINE_WITH_KEY(__localizeCommon.FILENAME_xlsx_TOPLEVEL, 0, actorName);
        string actorStillListName = Utility.LIST_ITEM(list, 2);

        //	画像の読み込み
        HashSet<string> imgList = new HashSet<string>();
        if (0 < actorStillListName.Length)
        {
            string[] stillList = Utility.LOAD("playlist/" + actorStillListName).Split('\n');
            foreach (string rirekiRow in stillList)
            {
                string[] rirekiRowList = rirekiRow.Split(',');	//・・・を分解
                string stillName = Utility.LIST_ITEM(rirekiRowList, (int)_Global.resSTILL.filename);

                if (!_Global.Instance.GET_STILL_CONTAIN(stillName)) { continue; }

                imgList.Add(stillName);
            }
            foreach (string filename in imgList) {
                _MyCache.Instance.registTextureFromResourceBytesAsync(filename);
            }
        }

	
		List<string> LIST = new List<string>(imgList);
        foreach (var GO in targetGO)
        {
            // Each slot takes a random still that is then removed, so no still repeats; with two
            // unlocked stills, the third image is hidden.
            int totalSize = LIST.Count;
            if (totalSize <= 0)
            {
                GO.SetActive(false);
                continue;
            }
            // Random.value lies in 0 to 1, so the product is at most 99999 and the modulo keeps
            // the index inside the list.
            int index = (int)(Random.value * 99999f) % totalSize;
            string imgName = LIST[index];
            _MyCache.Instance.setImageRange(GO, imgName, 350.0f, 250.0f);

            LIST.Remove(imgName);
        }


        yield return new WaitForEndOfFrame();
    }

    private IEnumerator loadImageLastPanel(GameObject lastPanelImageGO)
    {
        _SenarioPlayer SI = _SenarioPlayer.Instance;
        _MyCache MI = _MyCache.Instance;
        SenarioStepInfo SSI = SI.getSenarioStepInfo();
        string actorName = SSI.actorName;


        //	ハッピーエンドのデータ
        viewImageListUnit unit = viewImageList.Instance.getSceneImage(actorName, localizeText.VIEWIMAGELIST_HAPPYEND);
        // Falls back to the prologue start image, and stops without setting an image if that is
        // missing too.
        if (null == unit)
        {
            //	ハッピーエンドのデータ無い場合は、プロダクトの初期部分を表示
            unit = viewImageList.Instance.getSceneImage(localizeText.VIEWIMAGELIST_NO_SELECT, localizeText.VIEWIMAGELIST_PROLOGUE_START);
            if (null == unit) { yield break; }//見つからなかった
        }

        MI.registTextureFromResourceBytesAsync(unit.backImage);
        // Polls every frame until all pending cache loads finish, with no time limit.
        while (true)
        {
            if (MI.checkFinishAllRoutine())
            {
                break;
            }
            yield return null;
        }

        _MyCache.Instance.setImage(lastPanelImageGO, unit.backImage);



        yield break;
    }

    private void addBlackPanel()
    {
        GameObject GO = GameObject.Instantiate(_blackPanel);
        GO.transform.SetParent(_scrollContent.transform);
        GO.GetComponent<UnityEngine.UI.Image>().SetNativeSize();

        GO.transform.localScale = Vector3.one;
    }

    private void addMessagePanel()
    {
        GameObject GO = GameObject.Instantiate(_unit);
        GO.transform.SetParent(_scrollContent.transform);
        GO.transform.localScale = Vector3.one;

        Transform tf1 = GO.transform.Find("Image1");
        _imageGameobjectList.Add(tf1.gameObject);

        Transform tf2 = GO.transform.Find("Image2");
        _imageGameobjectList.Add(tf2.gameObject);

        Transform tf3 = GO.transform.Find("Image3");
        _imageGameobjectList.Add(tf3.gameObject);


        // Commas are stripped before the -*-COMMA-*- marker is turned back into commas; in the
        // other order the restored commas would be removed as well.
        string txt = Utility.LOAD(__localizeCommon.FILENAME_xlsx_END).Replace(",", string.Empty).Replace("-*-COMMA-*-", ",").Replace("[R]", "\n");

        UnityEngine.UI.Text T = Utility.getChildComponent<UnityEngine.UI.Text>(GO, "Text");
        T.text = txt;

        float tH = T.preferredHeight;
        // The panel is at least 720 high: a preferred height of 500 gives 720, and one of 1500
        // stays 1500.
        tH = tH < 720 ? 720 : tH;

        GO.GetComponent<RectTransform>().sizeDelta = new Vector2(900.0f, tH);
    }

    private void addLastPanel(bool isHappy)
    {
        if (isHappy)
        {
            GameObject GO = GameObject.Instantiate(_lastPanelHappy);
            GO.transform.SetParent(_scrollContent.transform);
            GO.GetComponent<UnityEngine.UI.Image>().SetNativeSize();
            GO.transform.localScale = Vector3.one;

            StartCoroutine(loadImageLastPanel(GO));
        }
        else
        {
            GameObject GO = GameObject.Instantiate(_lastPanelNormal);
            GO.transform.SetParent(_scrollContent.transform);
            GO.GetComponent<UnityEngine.UI.Image>().SetNativeSize();
            GO.transform.localScale = Vector3.one;
        }
    }

    private void Start()
    {
        bool isHappy = (localizeText.KOUKANDO_Threshold <= _SenarioPlayer.Instance.KOUKANDO());

        addBlackPanel();
        addMessagePanel();
        addLastPanel(isHappy);

        // Runs after all three panels exist and the message panel has its height, since the layout
        // sums the children's heights.
        _scrollContent.GetComponent<endrollLayout>().updateContentSize();

        StartCoroutine(loadImageUnitPanel(_imageGameobjectList));
    }
	
	private void Update () 
    {
        Vector2 pos = _scrollView.GetComponent<UnityEngine.UI.ScrollRect>().normalizedPosition;
        // A fixed step per frame, so scrolling from the top takes about 334 frames whatever the
        // frame rate.
        pos.y -= 0.003f;
        pos.y = (pos.y <= 0) ? 0 : pos.y;
        _scrollView.GetComponent<UnityEngine.UI.ScrollRect>().normalizedPosition = pos;



        if (Input.GetMouseButtonDown(0))
        {
            PotalScript.Instance.changeScene("top");
            _Global.Instance._clearAllReviewStep = 1;
            
            SenarioStepInfo SSI = _SenarioPlayer.Instance.getSenarioStepInfo();
            string actorName = SSI.actorName;
            
            _Global GLI = _Global.Instance;
            // Chapter 0 makes gotoKOISURU on the character screen start this actor again from
            // chapter 1.
            GLI.SET_CAPTER(actorName, 0);
            GLI.SET_CLEAR1_LUCKY_STEP(actorName,0);
            GLI.SET_KOUKANDO(actorName, 0);
            GLI.SET_REACH_CAPTER(actorName, 0);
            GLI.SET_REACH_SCRIPT_NUMBER(actorName, 0);
            GLI.SET_SCRIPT_NUMBER(actorName, 0);
            
            GLI.CURRENT_ACTOR_NAME = string.Empty;
        }

    }
}
