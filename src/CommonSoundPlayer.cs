/*
 * Keeps one object that lives across scenes, with two audio sources and two name-keyed tables of
 * clips. The first source plays one-shot effects and the second plays looping music. The common
 * table loads from Resources and the per-scene table loads through ResourceUtility. Registering a
 * name starts an asynchronous load, and the play calls pick up the finished clip later, so a play
 * asked for before loading ends returns false. Removal and bulk cleanup act only on the per-scene
 * table.
 */
using UnityEngine;
using System.Collections.Generic;
/// <summary>
/// Common sound player.
/// </summary>
public class CommonSoundPlayer : MonoBehaviour {

	/// <summary>
	/// Built on first access to Instance and kept through scene loads, so the same tables and
	/// sources serve the whole run.
	/// </summary>
	private static CommonSoundPlayer _instance = null;
	public static CommonSoundPlayer Instance
	{
		get{
			if(null == _instance){
				var com = Utility.GameobjectFindOrNew ("CommonSoundPlayer");
				var inst = Utility.ComponentFindOrNew<CommonSoundPlayer>(com);
				_instance = inst; 
				DontDestroyOnLoad(com);

				// The common "button" effect is registered once, when the singleton is first
				// built.
				_instance.addSoundCommon("button");

			}
			return _instance;
		}
	}
    private AudioSource _seSource;
    private AudioSource _bgmSource;
    
    /// <summary>
    /// Time.time at which the last effect started; together with the playing state it drops repeats
    /// that come within 0.05 seconds.
    /// </summary>
    private float _lastPlaying;
    /// <summary>
    /// Tag given with the last effect played, which stopSE compares against; it starts empty, so an
    /// empty tag matches until an effect plays.
    /// </summary>
    private string _currentSeTAG = string.Empty;


	private Dictionary<string,SeClipInfo> _clips = new Dictionary<string,SeClipInfo>();
    
	/// <summary>
	/// Common clips are never removed by the methods below, and they win over a per-scene entry of
	/// the same name.
	/// </summary>
	private Dictionary<string,SeClipInfo> _clipsCommon = new Dictionary<string,SeClipInfo>();

    void Awake() {

		// The first source added carries effects and the second carries music.
		gameObject.AddComponent<AudioListener>();
        _seSource = gameObject.AddComponent<AudioSource>();
        _bgmSource = gameObject.AddComponent<AudioSource>();
    }

	void addSoundCommon(string path){

		// Dictionary.Add throws if the path is already registered, so each name can be added only
		// once.
		_clipsCommon.Add ( path, new SeClipInfo(path));

		var si = _clipsCommon [path];
		if(null == si.clip && null == si._req){
			string  corePath = "_COMMON/" + path;
			// Resources paths take no extension, so "click.mp3" becomes "_COMMON/click".
			corePath = corePath.Replace (".mp3", "");

            si._req = Resources.LoadAsync<AudioClip>(corePath);

			Utility.LOG ("load:"+path);
		}
		
	}
    public void addSound( string path ){

		// As in the common table, a name already present throws; only the load route differs.
		_clips.Add ( path, new SeClipInfo(path));

		var si = _clips [path];
        if(null == si.clip && null == si._req){
			string  corePath = __localizeCommon.DEF_PATH + path;
			corePath = corePath.Replace (".mp3", "");

            si._req = ResourceUtility.Instance.LoadResourceAsync <AudioClip>(corePath);

			Utility.LOG ("load:"+path);
		}

	}

	/// <summary>
	/// BGMでなくSeの場合のみ指定のSE分を削除
	///　削除処理
	/// </summary>
	/// <param name="name">Name.</param>
	public void removeSe( string name ){

		// The indexer throws for an unregistered name, so callers check containsKey first.
		SeClipInfo si = _clips [name];
		AudioClip clip = si.clip;
		if (null != clip) {

			// BGMのSEの場合は飛ばす
			if (null != _bgmSource) {
				AudioClip bgms = _bgmSource.clip;
				if (null != bgms) {
					// If the music source holds a clip of the same name, the entry is kept and
					// nothing is removed.
					if (bgms.name.Equals (clip.name)) {
						return;	
					}
				}
			}
		

			//実際に流しているSEは強制終了
			if (null != _seSource) {
				AudioClip se = _seSource.clip;
				if (null != se) {
					if (se.name.Equals (clip.name)) {
						_seSource.Stop ();
					}
				}
			}
		}

		// destroy only drops the clip reference, and removing the entry lets a later addSound of
		// the same name succeed.
		si.destroy();
		_clips.Remove (name);
	}

	public void clearSe(){
		foreach( KeyValuePair<string,SeClipInfo> cp in _clips){
			cp.Value.destroy();
		}
		// Clears only the per-scene table; common clips stay.
		_clips.Clear ();
	}

	/// <summary>
	/// 登録サウンド数を返す
	/// </summary>
	public int Count{
		get {
			return _clips.Count;
		}
	}
    
	public bool playSE( string name,string TAG )
	{	
		SeClipInfo chkSi = null;

		if(_clips.ContainsKey(name)){
			chkSi = _clips [name];
		}
		// Checked after the per-scene table, so a common entry of the same name is used.
		if (_clipsCommon.ContainsKey (name)) {
			chkSi = _clipsCommon [name];
		}
		if (null == chkSi) {
			return false;
		}

		if (null == _seSource) {
			return false;
		}
		
		// The load is resolved on the first play after it finishes; while it is still loading the
		// clip is null and the call returns false, dropping that play.
		if(null == chkSi.clip && null != chkSi._req && chkSi._req.isDone ){
			chkSi.clip = ResourceUtility.Instance.getAssets<AudioClip>(chkSi._req);
			chkSi._req = null;
		}
		if(null == chkSi.clip  ){
			return false;
		}

        _seSource.volume = _Global.Instance.getSeVolume();
        if (_seSource.isPlaying)
        {
            float sub = Time.time - _lastPlaying;

            // With the last effect at 10.00 s and the source still playing, a call at 10.03 s
            // gives sub 0.03 and is skipped yet reports true, while a call at 10.06 s plays.
            if (0f <= sub && sub <= 0.05f)
            {
                //0.05秒以内で処理が呼ばれた場合は鳴らさない
                return true;
            }
        }
        _seSource.loop = false;
        _seSource.clip = chkSi.clip;
        // PlayOneShot lets effects overlap on the one source, and the volume is reread from
        // settings on every call.
        _seSource.PlayOneShot(chkSi.clip);
        _currentSeTAG = TAG;
        _lastPlaying = Time.time;
		return true;
    }
    
	/// <summary>タグしてされている音を終了　タグ指定で止められる音の設定のため
	///　
	/// </summary>
	/// <returns><c>true</c>, if SE was staoped, <c>false</c> otherwise.</returns>
	/// <param name="TAG">Tag.</param>
	public bool stopSE( string TAG )
	{
		if (_currentSeTAG.Equals (TAG)) {
			_seSource.Stop ();
		}
		// Returns true whether or not the tag matched.
		return true;
	}
    #region BGM
    
    public bool playBGM( string name )
    {
		SeClipInfo chkSi = null;
		
		if(_clips.ContainsKey(name)){
			chkSi = _clips [name];
		}
		if (_clipsCommon.ContainsKey (name)) {
			chkSi = _clipsCommon [name];
		}
		if (null == chkSi) {
			return false;
		}

		if (null == _bgmSource) {
			return false;
		}
		
		if(null == chkSi.clip && null != chkSi._req && chkSi._req.isDone ){
			chkSi.clip = ResourceUtility.Instance.getAssets<AudioClip>(chkSi._req);
			chkSi._req = null;
		}
		if(null == chkSi.clip  ){
			return false;
		}

		_bgmSource.volume = _Global.Instance.getBgmVolume();
        // Any current track is stopped before the switch, and the new one loops until stopBGM or
        // another playBGM.
        _bgmSource.Stop();
        _bgmSource.loop = true;
        _bgmSource.clip = chkSi.clip;
        _bgmSource.Play();
        return true;
    }
    public bool stopBGM()
    {
        if (null == _bgmSource)
        {
            return false;
        }

        _bgmSource.volume = _Global.Instance.getBgmVolume();
        _bgmSource.Stop();
        return true;
    }
    #endregion

	/// <summary>
	/// 非同期でロードしたデータを管理するクラス　
	/// </summary>
	private class SeClipInfo
	{
		public AsyncOperation _req;
		public AudioClip clip;
		public string resourceName = string.Empty;

		public SeClipInfo( string resourceName ){
			this.resourceName = resourceName;  
		}
		/// <summary>
		/// ClipデータクラスはSE管理データから呼ばれるのでこちらは呼ばない
		/// </summary>
		public void destroy(){
			clip = null;
		}
	}
	/// <summary>
	/// 指定のサウンドが登録されているかを返す
	/// </summary>
	public bool containsKey( string key )
	{
		return _clips.ContainsKey (key);
	}
	/// <summary>
	/// 削除指定リストと比較して使わないサンドを削除する
	/// </summary>
	public void removeNotHaveList(HashSet<string> soundList)
	{
		if ( null != soundList ) {
			// Keys are copied first because removeSe deletes from _clips during the loop. Names in
			// soundList are kept, and a null list removes every per-scene entry except one whose
			// clip the music is using.
			List<string> list = new List<string>(_clips.Keys);
			HashSet<string> hashSet = new HashSet<string>(soundList);
			foreach(string n in list)
			{
				if (hashSet.Contains (n)) {
					continue;
				}
				removeSe (n);
			}
		} else {
			//全削除
			List<string> list = new List<string>(_clips.Keys);
			foreach(string n in list)
			{
				removeSe (n);
			}
		}
	}

}
