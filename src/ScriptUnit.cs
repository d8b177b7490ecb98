/*
 * Parses one comma-separated scenario line into the fields of a scene and then plays that scene.
 * The constructor decodes the line into text, choices, actor faces and clothes, positions, scales
 * and sound instructions. setCurrentScene pushes the background, name plate, body text, choice
 * buttons, still flag and sound to the UI through the _Global, _MyCache, _SenarioPlayer and
 * CommonSoundPlayer singletons, and sets _nowReset. update is then called each frame with a
 * dictionary of ActorData that outlives this unit; it eases each actor toward its target, binds
 * entries to the two actor slots, and puts the larger actor in front.
 */
using UnityEngine;
using UnityEngine.UI;  //画像を扱う用
using UnityEngine.Video;
using UnityEngine.Events;

using System.Collections.Generic;

public class ScriptUnit
{

    /// <summary>
    /// Parsed from field 0; also serves as the key under which choices are recorded and queried in
    /// _SenarioPlayer.
    /// </summary>
    public int _lineNumber = 0;
    public string _bg = string.Empty;
    public string _effect = string.Empty;

    public string actorName = string.Empty;
    public string facePlate = string.Empty;

    public string bodyText = string.Empty;

    public int jumpTo = 0;

    /// <summary>
    /// True when at least one of the three choice texts is non-empty.
    /// </summary>
    public bool _haveSelect = false;
    public string selectText1 = string.Empty;
    public string selectText2 = string.Empty;
    public string selectText3 = string.Empty;

    public int selectjumpTo1 = 0;
    public int selectjumpTo2 = 0;
    public int selectjumpTo3 = 0;

    /// <summary>
    /// Each value is passed with the matching selectjumpTo to jumpCallback when that choice button
    /// is pressed.
    /// </summary>
    public int hyouka1 = 0;
    public int hyouka2 = 0;
    public int hyouka3 = 0;

    public bool _isStill = false;

    /// <summary>
    /// The scene objects are looked up by name on the first update and then cached.
    /// </summary>
    private GameObject Actor1;
    private GameObject Actor2;
    private GameObject Actor1Face;
    private GameObject Actor2Face;
    private GameObject Actor1Body;
    private GameObject Actor2Body;
    private GameObject ActorCamera1;
    private GameObject ActorCamera2;

    /// <summary>
    /// Multiplies transSpeed in the easing step; "☆same" lowers it to 0.05, so the step at 60 fps
    /// drops from 0.1 to 0.005 of the remaining distance.
    /// </summary>
    private float scaleSpeed = 1.0f;
    private float transSpeed = 0.1f;
    private float fadeSpeed = 0.1f;

    public string face1 = string.Empty;
    public string clothe1 = string.Empty; 
    public Vector2 positionBody1 = new Vector2(0,0);
    /// <summary>
    /// Uniform target scale; its z component also decides which actor is drawn in front.
    /// </summary>
    public Vector3 posScale1 = new Vector3(1f,1f,1f);
    public string face2 = string.Empty;
    public string clothe2 = string.Empty;
    public Vector2 positionBody2 = new Vector2(0,0);
    public Vector3 posScale2 = new Vector3(1f,1f,1f);

    public string bgmSe = string.Empty;
    public string bgmSeEffect = string.Empty;

    public string _other = string.Empty;

	//テキストによる改行
	//[R]で改行
	//，を入力するばあい-*-COMMA-*-

    private bool _nowReset = true;

    /// <summary>
    /// Refilled every update with the actor roots drawn this frame, for the front/back ordering at
    /// the end.
    /// </summary>
    private List<GameObject> chkActorList = new List<GameObject>();

    /// <summary>
    /// Tint for a choice panel that was already chosen before.
    /// </summary>
    private static Color selectedColor = new Color(1f,1f,(112f/255));

    /// <summary>
    /// Fields are read by position, so the line needs at least 31 comma-separated fields, or an
    /// IndexOutOfRangeException is thrown. Numeric fields that fail to parse become 0 because
    /// TryParse writes 0 on failure, so a reused variable never carries over an earlier value.
    /// </summary>
    public ScriptUnit(string scriptLine) 
    {
        int intNum1 =0;
        int intNum2 =0;
        int intNum3 =0;
        string[] strAry = scriptLine.Split(',');
        for( int ii = 0; ii < strAry.Length; ii++ ) 
        {
            // The markers are decoded after splitting, so "-*-COMMA-*-" becomes a literal comma
            // inside its field and never splits it.
            strAry[ii]= strAry[ii].Replace("[R]", "\n");
            strAry[ii]= strAry[ii].Replace("-*-COMMA-*-", ",");
        }

        int.TryParse(strAry[0],out intNum2);
        _lineNumber = intNum2;

        _effect = strAry[1];

        _bg = strAry[2];
        
        intNum1 = 0;
        int.TryParse(strAry[3],out intNum1);
        jumpTo = intNum1;

        actorName = strAry[4];
        bodyText = strAry[5];
        selectText1 = strAry[6];
        selectText2 = strAry[7];
        selectText3 = strAry[8];
        int.TryParse(strAry[9],out intNum1);
        selectjumpTo1 = intNum1;
        int.TryParse(strAry[10],out intNum1);
        selectjumpTo2 = intNum1;
        int.TryParse(strAry[11],out intNum1);
        selectjumpTo3 = intNum1;

        int.TryParse(strAry[12],out intNum3);
        hyouka1 = intNum3;
        int.TryParse(strAry[13],out intNum3);
        hyouka2 = intNum3;
        int.TryParse(strAry[14],out intNum3);
        hyouka3 = intNum3;

        // For example, empty first and second texts with a non-empty third still turn the choice
        // panel on.
        _haveSelect = 0 < selectText1.Length || 0 < selectText2.Length || 0 < selectText3.Length;

        face1 = strAry[15];
        clothe1 = strAry[16];

        float position1_X;
        float position1_Y;
        float position1_ScaleXYZ;
        // One parsed scale applies to x, y and z, so "1.5" gives (1.5, 1.5, 1.5) and an empty
        // field gives 0.
        float.TryParse(strAry[17], out position1_X);
        float.TryParse(strAry[18], out position1_Y);
        float.TryParse(strAry[19], out  position1_ScaleXYZ);
        positionBody1.x = position1_X;
        positionBody1.y = position1_Y;
        posScale1.x = position1_ScaleXYZ;
        posScale1.y = position1_ScaleXYZ;
        posScale1.z = position1_ScaleXYZ;

        face2 = strAry[20];
        clothe2 = strAry[21];

        float position2_X;
        float position2_Y;
        float position2_ScaleXYZ;
        float.TryParse(strAry[22], out position2_X);
        float.TryParse(strAry[23], out position2_Y);
        float.TryParse(strAry[24], out position2_ScaleXYZ);
        positionBody2.x = position2_X;
        positionBody2.y = position2_Y;
        posScale2.x = position2_ScaleXYZ;
        posScale2.y = position2_ScaleXYZ;
        posScale2.z = position2_ScaleXYZ;

        // Case-sensitive: only the exact text "True" marks a still; "true" does not.
        _isStill = strAry[26].Equals("True");

        bgmSe = strAry[27];
        bgmSeEffect = strAry[28];
        _other = strAry[29];
        facePlate = strAry[30];
    }
    /// <summary>
    /// Requires last to be non-null when _effect contains "☆same"; canvas4 may be null, and then
    /// choices are skipped.
    /// </summary>
    public void setCurrentScene(GameObject canvas4, GameObject bodyTextGameObject, UnityAction<int, int> jumpCallback, ScriptUnit last)
    {
        _Global gobj = _Global.Instance;
        _MyCache myCache = _MyCache.Instance;
        _SenarioPlayer mG = _SenarioPlayer.Instance;

        // Reuses the previous line's faces, clothes and positions at scale 1.2, and slows the
        // easing, so the same actors zoom in gradually.
        if ( _effect.IndexOf("☆same") != -1 ) 
        {
            scaleSpeed = 0.05f;
            face1 = last.face1;
            face2 = last.face2;

            clothe1 = last.clothe1;
            clothe2 = last.clothe2;

            positionBody1.x = last.positionBody1.x;
            positionBody1.y = last.positionBody1.y;
            posScale1.x = 1.2f;
            posScale1.y = 1.2f;
            posScale1.z = 1.2f;

            positionBody2.x = last.positionBody2.x;
            positionBody2.y = last.positionBody2.y;
            posScale2.x = 1.2f;
            posScale2.y = 1.2f;
            posScale2.z = 1.2f;
        }

        // The background is fitted to a 1334 by 750 range.
        myCache.setChildImageRange(null, "Background", _bg,true,1334f,750f);

        myCache.setChildImage(null, "FacePlate", facePlate);

        // The [R] breaks decoded in the constructor are stripped again here, then the name tokens
        // are filled in before KINSOKU.chk processes the text.
        bodyText = bodyText.Replace("\n", string.Empty);
        bodyText = bodyText.Replace("<%=NAME=%>", gobj._heroineFamilyName);
        bodyText = bodyText.Replace("<%=HERO=%>", gobj._heroineName);

        bodyText = KINSOKU.chk(bodyText, bodyTextGameObject);

        actorName = actorName.Replace("\n", string.Empty);
        actorName = actorName.Replace("<%=NAME=%>", gobj._heroineFamilyName);
        actorName = actorName.Replace("<%=HERO=%>", gobj._heroineName);

        Utility.setChildComponentText(null, "Name", actorName);

        var bgoj = Utility.getChildComponent<Image>(null, "NamePlate");
        // Hides the name plate when the speaker name is empty.
        bgoj.enabled = 0 < actorName.Length;

        // 言葉選択肢
        if (null != canvas4)
        {
            canvas4.SetActive(_haveSelect);
            if ( _haveSelect)
            {
                // Copied to a local that the button lambdas capture.
                int tmpLineNumber = _lineNumber;
                // Each panel is tinted when _SenarioPlayer reports that choice as selected earlier
                // for this line.
                Utility.getChildComponent<Image>(canvas4, "selectPanel1").color = mG.isSelectedItem(tmpLineNumber, 1) ? selectedColor : Color.white;
                Utility.getChildComponent<Image>(canvas4, "selectPanel2").color = mG.isSelectedItem(tmpLineNumber, 2) ? selectedColor : Color.white;
                Utility.getChildComponent<Image>(canvas4, "selectPanel3").color = mG.isSelectedItem(tmpLineNumber, 3) ? selectedColor : Color.white;

                Utility.setChildComponentText(canvas4, "selectText1", selectText1);
                Utility.setChildComponentText(canvas4, "selectText2", selectText2);
                Utility.setChildComponentText(canvas4, "selectText3", selectText3);

                // Each button first records the choice, then jumps with that choice's target and
                // hyouka value.
                Utility.setChildComponentButtonListener(canvas4, "selectButton1", () =>
                {
                    mG.selectItem(tmpLineNumber, 1);
                    jumpCallback(selectjumpTo1, hyouka1);
                });
                Utility.setChildComponentButtonListener(canvas4, "selectButton2", () =>
                {
                    mG.selectItem(tmpLineNumber, 2);
                    jumpCallback(selectjumpTo2, hyouka2);
                });
                Utility.setChildComponentButtonListener(canvas4, "selectButton3", () =>
                {
                    mG.selectItem(tmpLineNumber, 3);
                    jumpCallback(selectjumpTo3, hyouka3);
                });
            }
        }

        if (_isStill)
        {
            gobj.SET_STILL(_bg);
        }

        // "bgm_start" plays bgmSe as BGM and "bgm_finish" stops it. Any other value, including an
        // empty one, passes bgmSe to playSE.
        if ( bgmSeEffect.Equals("bgm_start") ) 
        {
            CommonSoundPlayer.Instance.playBGM(bgmSe);
        } 
        else if ( bgmSeEffect.Equals("bgm_finish") ) 
        {
            CommonSoundPlayer.Instance.stopBGM();
        } 
        else
        {
            CommonSoundPlayer.Instance.playSE(bgmSe, "scriptSE");
        }

        _nowReset = true;
    }
    /// <summary>
    /// _buf is keyed by clothe (body) name and is kept between lines, so an actor present in
    /// consecutive lines keeps its eased position, scale and alpha instead of restarting.
    /// </summary>
    public void update(Dictionary<string, ActorData> _buf)
    {
        chkActorList.Clear();

        Actor1 = (null == Actor1) ? GameObject.Find("Actor1") : Actor1;
        Actor2 = (null == Actor2) ? GameObject.Find("Actor2") : Actor2;
        Actor1Face = (null == Actor1Face) ? GameObject.Find("Actor1Face") : Actor1Face;
        Actor2Face = (null == Actor2Face) ? GameObject.Find("Actor2Face") : Actor2Face;
        Actor1Body = (null == Actor1Body) ? GameObject.Find("Actor1Body") : Actor1Body;
        Actor2Body = (null == Actor2Body) ? GameObject.Find("Actor2Body") : Actor2Body;
        ActorCamera1 = (null == ActorCamera1) ? GameObject.Find("ActorCamera1") : ActorCamera1;
        ActorCamera2 = (null == ActorCamera2) ? GameObject.Find("ActorCamera2") : ActorCamera2;

        // Row is slot 0 or 1; columns are root, face, body, and the camera object whose
        // chkOnPostRender reports rendering.
        var buf_GameObj = new GameObject[, ]{
            { Actor1, Actor1Face, Actor1Body, ActorCamera1 },
            { Actor2, Actor2Face, Actor2Body, ActorCamera2 },
        }; 

        // Normalises to 60 fps: at 30 fps deltaTime is about 0.0333, which gives 2.0, so each
        // frame's step is twice as large.
        float tgtDeltaSec = Time.deltaTime / 0.016666668f;

        int loopCount = 2;
        string[] face = new [] {face1, face2 };
        string[] body = new [] {clothe1, clothe2 };
        Vector2[] tgtPos = new [] { positionBody1, positionBody2 };
        Vector3[] tgtScale = new [] { posScale1, posScale2 };

        if (_nowReset)
        {
            _nowReset = false;

            for( int ii = 0; ii < loopCount; ii++ ) 
            {
                string faceName = face[ii];
                string bodyName = body[ii];
                // A slot with no clothe name has no actor on this line.
                if ( 0 >= bodyName.Length) 
                {
                    continue;
                }

                ActorData tmpData = null;
                if ( _buf.ContainsKey(bodyName))
                {
                    tmpData = _buf[bodyName];
                }
                else
                {
                    // A new actor starts at its target position and scale with alpha 0, so it
                    // fades in rather than sliding in.
                    tmpData = new ActorData();
                    _buf.Add(bodyName, tmpData);

                    var lPos = this.getScreenPos(tgtPos[ii]);

                    tmpData.alpha = 0;
                    tmpData.pos = lPos;
                    tmpData.scale = tgtScale[ii];
                    tmpData.cameraRender = false;
                    tmpData.append = false;
                }
                // Existing entries also take this line's face, so a changed expression keeps the
                // entry.
                tmpData.faceName = faceName;
                tmpData.bodyName = bodyName;
            }
        }

        // リセットして次を探す
        foreach( var f in _buf ) 
        {
            var dat = f.Value;
            dat.targetBufIdx = -1;
            dat.chkFrame = false;
        }

        //　FreimCHK
        foreach( var f in _buf ) 
        {
            var dat = f.Value;
            int targetIdx = -1;
            // If both slots use the same body name, slot 1 wins.
            targetIdx = body[0].Equals(dat.bodyName) ? 0 : targetIdx; 
            targetIdx = body[1].Equals(dat.bodyName) ? 1 : targetIdx;
            if (0 <= targetIdx)
            {
                dat.append = true;
                var lPos = this.getScreenPos(tgtPos[targetIdx]);

                // Exponential ease that moves a fixed fraction of the remaining gap: with spd 0.1
                // from 0 toward 100, x goes 10, 19, 27.1 and so on.
                var spd = transSpeed * scaleSpeed * tgtDeltaSec;
                dat.pos.x += (lPos.x - dat.pos.x) * spd;
                dat.pos.y += (lPos.y - dat.pos.y) * spd;
                dat.scale += (tgtScale[targetIdx] - dat.scale) * spd;
                // Fading in waits until the slot's camera has reported a render.
                if (dat.cameraRender)
                {
                    dat.alpha += (1.0f - dat.alpha) * (fadeSpeed * tgtDeltaSec);
                }
            }
            else
            {
                dat.append = false;
                // Actors absent from this line fade out; with fadeSpeed 0.1 at 60 fps, any alpha
                // below 0.1 snaps to 0.
                dat.alpha += (0.0f - dat.alpha) * fadeSpeed * tgtDeltaSec;
                if (dat.alpha < fadeSpeed * tgtDeltaSec)
                {
                    dat.alpha = 0.0f;
                }
            }
        }

        // Free slots, with -1 marking a claimed one. Actors on this line claim first, then fading
        // ones. An entry takes a slot whose current body sprite name is contained in its bodyName,
        // which keeps an actor on the slot it already shows.
        int[] bufIdxs = new [] {0, 1};
        foreach(bool isFramed in new [] {true, false} )
        {
            foreach( var f in _buf ) 
            {
                var dat = f.Value;
                if (isFramed != dat.append) continue;

                for( int li = 0; li < bufIdxs.Length; li++ ) 
                {
                    var chkIdx = bufIdxs[li];
                    if (chkIdx < 0) continue;

                    var body_obj = buf_GameObj[chkIdx, 2];
                    var image_cmp = body_obj.GetComponent<Image>();
                    if (null == image_cmp) continue;
                    if (null == image_cmp.sprite) continue;

                    if (dat.bodyName.Contains(image_cmp.sprite.name) )
                    {
                        dat.targetBufIdx = chkIdx;
                        dat.chkFrame = true;
                        bufIdxs[li] = -1;
                        break;
                    }
                }
            }
        }

        // Entries that are still unmatched take the remaining free slots in order; when more than
        // two entries exist, the extra ones get no slot this frame.
        foreach( var f in _buf ) 
        {
            var dat = f.Value;
            if (0 <= dat.targetBufIdx) continue;
            for( int li = 0; li < bufIdxs.Length; li++ ) 
            {
                var chkIdx = bufIdxs[li];
                if (chkIdx < 0) continue;

                dat.targetBufIdx = chkIdx;
                bufIdxs[li] = -1;
                break;
            }
        }

        foreach( var f in _buf ) 
        {
            var dat = f.Value;
            if (dat.targetBufIdx < 0) continue;

            var targetIdx = dat.targetBufIdx;
            var face_obj = buf_GameObj[targetIdx, 1];
            var body_obj = buf_GameObj[targetIdx, 2];
            var parnt = buf_GameObj[targetIdx, 3];

            _MyCache.Instance.setImageImmediately(face_obj, dat.faceName);
            _MyCache.Instance.setImageImmediately(body_obj, dat.bodyName);

            // A slot assigned without a sprite match clears cameraRender and the camera's
            // post-render flag, so the actor stays hidden until the camera has rendered the new
            // images.
            if (!dat.chkFrame)
            {
                dat.cameraRender = false;
                parnt.GetComponent<chkOnPostRender>().resetOnPostRenderFlg();
            }
            if (!dat.cameraRender && parnt.GetComponent<chkOnPostRender>().getOnPostRenderFlg())
            {
                dat.cameraRender = true;
            }
        }

        // 反映
        foreach( var f in _buf ) 
        {
            var dat = f.Value;
            if (dat.targetBufIdx < 0) continue;

            var targetIdx = dat.targetBufIdx;
            var go = buf_GameObj[targetIdx, 0];

            // Pushes the eased state to the root RawImage; the image stays disabled until
            // cameraRender is true.
            go.transform.localScale = dat.scale;
            go.transform.localPosition = dat.pos;
            var imgCmp = go.GetComponent<RawImage>();
            imgCmp.SetNativeSize();
            imgCmp.color = new Color(1f, 1f, 1f, dat.alpha);

            chkActorList.Add(go);
            imgCmp.enabled = dat.cameraRender;
        }

        // Slots left unclaimed are collapsed to zero scale at the origin.
        for( int ii = 0; ii < bufIdxs.Length; ii++ ) 
        {
            var chkIdx = bufIdxs[ii];
            if (chkIdx < 0) continue;

            GameObject go = buf_GameObj[chkIdx, 0];
            go.transform.localScale = Vector3.zero;
            go.transform.localPosition = Vector3.zero;
        }

        // 必要ないやつを削除
        List<string> destKeys = new List<string>(_buf.Keys);
        foreach(var k in destKeys )
        {
            var dat = _buf[k];
            // An entry is dropped only once it is off this line and fully faded out.
            if (false == dat.append && dat.alpha <= 0)
            {
                _buf.Remove(k);
            }
        }

        // The larger z scale goes to the front; on a tie the first drawn actor goes to the front,
        // so scales 1.2 and 1.0 put the 1.2 actor in front.
        if (2 <= chkActorList.Count)
        {
            var go0 = chkActorList[0];
            var go1 = chkActorList[1];
            if (go1.transform.localScale.z <= go0.transform.localScale.z)
            {
                go0.transform.SetParent(GameObject.Find("CanvasSortFront").transform);
                go1.transform.SetParent(GameObject.Find("CanvasSortBack").transform);
            }
            else
            {
                go0.transform.SetParent(GameObject.Find("CanvasSortBack").transform);
                go1.transform.SetParent(GameObject.Find("CanvasSortFront").transform);
            }
        }
    }

    /// <summary>
    /// Returns the script position unchanged, so script coordinates are used directly as local
    /// positions.
    /// </summary>
    private Vector2 getScreenPos( Vector2 lpos )
    {
        return lpos;
    }

    public bool haveStill()
    {
        return _isStill;
    }

    public bool haveSelection()
    {
        return _haveSelect;
    }
}
