/*
 * Builds the still album for the actor chosen in _Global. The actor's row in the top-level table
 * names a playlist of stills; the unlocked entries are handed to the cache, and one coroutine per
 * row fills a unit under the content parent. Unlocked units load their texture and open a
 * full-size view on tap. Locked ones show the happy or normal placeholder sprite, chosen by the
 * row's flag, and do nothing on tap.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Spine.Unity;

public class rootAlbum : MonoBehaviour
{
    public GameObject _homeButton = null;
    public GameObject _contentParent = null;
    public GameObject _stillUnit = null;
    public GameObject _stillButton = null;
    public Sprite _normal = null;
    public Sprite _happy = null;

    private string[] _stillList;

    private void setScene()
    {
        string nowActorName = _Global.Instance._tempActorName;

        //	キャラリストに対応する行を取得
        string[] row = Utility.LOAD_LINE_WITH_KEY(__localizeCommon.FILENAME_xlsx_TOPLEVEL, 0, nowActorName);

        //	アクターのスチルファイルのpath
        string actorStillListName = Utility.LIST_ITEM(row, 2);


        if (actorStillListName.Length <= 0) { return; }//	スチル定義がない場合はスチル表示できないので掃き出し


        //	読み出し
        _stillList = Utility.LOAD("playlist/" + actorStillListName).Split('\n');

        //	画像の読み込み
        HashSet<string> imgList = new HashSet<string>();
        foreach (string rirekiRow in _stillList)
        {
            string[] rirekiRowList = rirekiRow.Split(',');	//・・・を分解
            string stillName = Utility.LIST_ITEM(rirekiRowList, (int)_Global.resSTILL.filename);
            // Only stills the player has unlocked go into the set; the second pass below still
            // creates a unit for every row.
            if (!_Global.Instance.GET_STILL_CONTAIN(stillName)) { continue; }
            imgList.Add(stillName);
        }
        _MyCache.Instance.done(imgList);


        foreach (string rirekiRow in _stillList)
        {
            string[] rirekiRowList = rirekiRow.Split(',');	//・・・を分解
            string stillName = Utility.LIST_ITEM(rirekiRowList, (int)_Global.resSTILL.filename);
            bool isHappyEnd = Utility.LIST_ITEM(rirekiRowList, (int)_Global.resSTILL.flg).Equals("happyEnd");

            //	鍵開いてるか
            bool isOpenStill = _Global.Instance.GET_STILL_CONTAIN(stillName);
            // A null name marks the unit as locked, which loadImage uses to choose the placeholder
            // branch.
            StartCoroutine(loadImage(isOpenStill ? stillName : null, isHappyEnd));
        }
    }

    private IEnumerator loadImage(string filename, bool isHappyEnd)
    {
        // A unit that already exists with this name is reused and reparented instead of cloned.
        GameObject GO = GameObject.Find(filename);
        if (null == GO)
        {
            GO = GameObject.Instantiate(_stillUnit);
            GO.name = filename;
            GO.transform.SetParent(_contentParent.transform);
        }
        else
        {
            GO.transform.SetParent(_contentParent.transform);
        }



        if (null != filename)
        {
            _MyCache.Instance.registTextureFromResourceBytesAsync(filename);

            //	取得出来るまでループして待つ
            float timer = Time.realtimeSinceStartup;
            // Waits on every pending cache load, not just this one, and gives up after 10 seconds
            // of real time, leaving the unit without an image, a listener or a reset scale.
            while (true)
            {
                if (_MyCache.Instance.checkFinishAllRoutine()) { break; }
                if (10.0f < Time.realtimeSinceStartup - timer) { yield break; }

                yield return new WaitForEndOfFrame();
            }

            _MyCache.Instance.setChildImage(_contentParent, GO.name, GO.name);

            GO.transform.localScale = Vector3.one;

            // GO.name equals filename here for both new and reused units, since reused ones were
            // found by that name.
            Utility.setComponentButtonListener(GO,
                () =>
                {
                    openStill(GO.name);
                }
            );


        }
        else //未登録
        {
            if (isHappyEnd)
            {
                Utility.setComponentImage(GO, _happy);
                Utility.setComponentButtonListener(GO, () => { });
                GO.transform.localScale = Vector3.one;
            }
            else
            {
                Utility.setComponentImage(GO, _normal);
                Utility.setComponentButtonListener(GO, () => { });
                GO.transform.localScale = Vector3.one;
            }
        }

        yield break;
    }



    private void Awake()
    {
        //初回起動時はホームボタンを押されないようにしておく
        if (_Global.Instance._firstPlay)
        {
            _homeButton.SetActive(false);
        }
    }

    private void Start()
    {
        setScene();
    }

    private void openStill(string imageName)
    {
        // Stills not yet in the cache cannot be shown, so the tap is ignored.
        if (!_MyCache.Instance.ContainsKey(imageName))
        {
            return;
        }

        _stillButton.SetActive(true);

        // Fills the full-view button with the still at 1334 by 750, and the button's own listener
        // hides it again on the next tap.
        _MyCache.Instance.setImageRange(_stillButton, imageName, 1334, 750);

        Utility.setComponentButtonListener(_stillButton, () =>
        {
            _stillButton.SetActive(false);
        });
    }
}
