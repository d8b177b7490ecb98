/*
 * Lists three actors from the top-level table and opens the character screen for the one tapped.
 * Each listActorButton passes its actor name to rootList, which stores it in _Global for the next
 * scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class listActorButton : MonoBehaviour
{
    public rootList _script = null;
    public string _actorName = string.Empty;
    public void call()
    {
        _script.selectActor(_actorName);
    }

    public void Start()
    {
        UnityEngine.UI.Button B = this.GetComponent<UnityEngine.UI.Button>();
        // Makes the button tint the parent's Image when pressed, rather than its own graphic.
        B.targetGraphic = this.transform.parent.GetComponent<UnityEngine.UI.Image>();
    }
}

public class rootList : MonoBehaviour
{
    public GameObject _homeButton = null;

    public void selectActor(string actorName)
    {
        _Global.Instance._tempActorName = actorName;

        PotalScript.Instance.changeScene("chara");
    }

    public void gotoTopScene()
    {
        PotalScript.Instance.changeScene("top");
    }

    private void Awake()
    {
        //初回起動時はホームボタンを押されないようにしておく
        if (_Global.Instance._firstPlay)
        {
            _homeButton.SetActive(false);
        }
        
        string allData = Utility.LOAD(__localizeCommon.FILENAME_xlsx_TOPLEVEL);
        string[] line = allData.Split('\n');

        //安全性の為、Resourcesobjのような汎用ではないコードを使う
        Utility.getChildComponent<listActorButton>(null, "Range1")._actorName = Utility.LIST_ITEM(line[1].Split(','), 0);
        Utility.getChildComponent<listActorButton>(null, "Range2")._actorName = Utility.LIST_ITEM(line[2].Split(','), 0);
        Utility.getChildComponent<listActorButton>(null, "Range3")._actorName = Utility.LIST_ITEM(line[3].Split(','), 0);
    }
}
