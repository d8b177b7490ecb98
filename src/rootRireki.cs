/*
 * Holds small display helpers. These are a flag set after a camera renders, two Spine animation
 * drivers that take requests and act on them once in LateUpdate, and a history log that appends
 * lines into stacked text blocks inside a scroll view. ActorData is a plain data holder with no
 * behaviour of its own.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Spine.Unity;
using Spine.Unity.Modules;

public class ActorData
{
	public int targetBufIdx = 0;
	public bool chkFrame = false;
	public bool append = false;
	public bool cameraRender = false;
	
	public Vector2 pos;
	public Vector3 scale;
	public float	alpha = 0.0f;
	public string faceName;
	public string bodyName;
}

public class chkOnPostRender : MonoBehaviour
{
    /// <summary>
    /// Set by Unity after the camera this is on renders, and kept until resetOnPostRenderFlg clears
    /// it, so a caller can poll for a finished render.
    /// </summary>
    private bool _chkOnPostRenderFlg = false;
    public bool getOnPostRenderFlg()
    {
        return _chkOnPostRenderFlg;
    }
    public void resetOnPostRenderFlg()
    {
        _chkOnPostRenderFlg = false;
    }
    private void OnPostRender()
    {
        _chkOnPostRenderFlg = true;
    }
}

public class loveEffectScript : MonoBehaviour
{
    private SkeletonGraphic _anim = null;
    private int _state = 0;
    private float _posX = 0;
    private void Start()
    {
        _anim = this.gameObject.GetComponent<SkeletonGraphic>();
        _anim.AnimationState.SetAnimation(0, "love_effect", false);
    }
    public void show(float posX)
    {
        _state = 1;
        _posX = posX;
    }
    public void LateUpdate()
    {
        int state = _state;
        // The request is taken once: several show calls in one frame play one effect at the last
        // position given.
        _state = 0;

        if (state == 1)
        {
			int diff = 100;
            this.transform.localPosition = new Vector3(_posX+diff, 0.0f);
            _anim.AnimationState.SetAnimation(0, "love_effect", false);
        }
    }
}

public class MainGameIconScript : MonoBehaviour
{
    private SkeletonGraphic _anim = null;
    private int _state = 0;
    private void Start()
    {
        _anim = this.gameObject.GetComponent<SkeletonGraphic>();
        _anim.AnimationState.Complete += OnCompleteSpineAnim;
        _state = 1;
    }
    /// <summary>
    /// Completing the fade-in or an idle pass sets state 2, which replays the idle animation, so
    /// idle repeats until click asks for the fade-out; the fade-out's end starts nothing.
    /// </summary>
    void OnCompleteSpineAnim(Spine.TrackEntry track)
    {
        string animationName = track.animation.name;
        if (animationName.Equals("next-btn_fadein"))
        {
            _state = 2;
        }
        else if (animationName.Equals("next-btn_idle_move"))
        {
            _state = 2;
        }
        else if (animationName.Equals("next-btn_fadeout"))
        {
        }
    }

    public void show()
    {
        _state = 1;
    }
    public void click()
    {
        _state = 3;
    }

    public void LateUpdate()
    {
        int state = _state;
        // Clearing first means each request plays its animation once, in the LateUpdate after it
        // was made.
        _state = 0;

        if (state == 1)
        {
            _anim.AnimationState.SetAnimation(0, "next-btn_fadein", false); return;
        }
        if (state == 2)
        {
            _anim.AnimationState.SetAnimation(0, "next-btn_idle_move", false); return;
        }
        if (state == 3)
        {
            _anim.AnimationState.SetAnimation(0, "next-btn_fadeout", false); return;
        }
    }
}

public class rirekiLayout : MonoBehaviour
{
    public GameObject _scrollView = null;
    public GameObject _rirekiText = null;
    
    private GameObject _current = null;
    private float _totalHeight = 0;


    public void updateLog(string currentText)
    {
        if (null == currentText) { return; }
        if (string.Empty.Equals(currentText)) { return; }

        // A new block starts at the height already taken by the finished blocks above it.
        if (null == _current)
        {
            GameObject GO = GameObject.Instantiate(_rirekiText);
            GO.SetActive(true);
            GO.transform.SetParent(this.transform);
            GO.name = "rireki";
            GO.transform.localScale = Vector3.one;
            GO.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));

			GO.GetComponent<RectTransform>().localPosition = new Vector3(0f, -_totalHeight,0f);


			UnityEngine.UI.Text T = GO.GetComponent<UnityEngine.UI.Text>();

			T.text = string.Empty;

			_current = GO;
        }

		float h = 0;

		if (null != _current)
		{
			UnityEngine.UI.Text TE = _current.GetComponent<UnityEngine.UI.Text>();
			// Each line, including the first, is added after a line break.
			TE.text = TE.text + "\n" + currentText;

			h = TE.preferredHeight;
			h = (h - 20 /*現在移行するバッファの高さを探して引く*/);
			_current.GetComponent<RectTransform>().sizeDelta = new Vector2( 780, h);

			// Once the text grows past 1000 high the block is closed: at 1040, its height of 1020
			// joins _totalHeight, and the next line starts a new block below.
			if (1000 < TE.preferredHeight)
			{
				//	新しいオブジェクト作り直しマース
				_current = null;
				_totalHeight += h;
				h = 0;
			}
		}


        GetComponent<RectTransform>().sizeDelta = new Vector2(833, _totalHeight + h);
    }

    public void resetScrollPos()
    {
        UnityEngine.UI.ScrollRect sr = _scrollView.GetComponent<UnityEngine.UI.ScrollRect>();
        // 0 is the bottom of the scroll range, where the newest lines are.
        sr.verticalNormalizedPosition = 0.0f;
    }

}
