/*
 * Waits over one second, then once records story progress, applies pending diamond deductions,
 * saves and changes scene.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class rootMainGameStep2 : MonoBehaviour
{
	//商品閲覧でダイアモンド減らす実験
	public static int USE_NORMAL_DIAMOND = 0;
	/// <summary>
	/// Pending deductions set elsewhere; each is zeroed before subtracting, so it applies once.
	/// </summary>
	public static int USE_PURCHASE_DIAMOND = 0;
	//
	private float _timer = 0f;
    private bool _flg = true;

	// ================================================================

	void Update()
	{
		this._timer += Time.deltaTime;
		if (this._timer <= 1f)
		{
			return;
		}
		if (this._flg)
		{
			this._flg = false;
			PotalScript potal = PotalScript.Instance;
			_Global global = _Global.Instance;
			_SenarioPlayer player = _SenarioPlayer.Instance;
			//
			SenarioStepInfo step = player.getSenarioStepInfo();
			//
			if (global.GET_REACH_CAPTER(step.actorName) < step.capterNumber)
			{
				// A later chapter resets the reached script to 0, and the next check raises it;
				// e.g. reached 2/3, now at 3/1, becomes 3/0, then 3/1.
				global.SET_REACH_CAPTER(step.actorName, step.capterNumber);
				global.SET_REACH_SCRIPT_NUMBER(step.actorName, 0);
			}
			if (global.GET_REACH_CAPTER(step.actorName) == step.capterNumber && global.GET_REACH_SCRIPT_NUMBER(step.actorName) < step.scriptNumber)
			{
				global.SET_REACH_SCRIPT_NUMBER(step.actorName, step.scriptNumber);
			}
			//
			//ダイアモンドを減らす
			if (0 < USE_NORMAL_DIAMOND)
			{
				int useValue = USE_NORMAL_DIAMOND;
				USE_NORMAL_DIAMOND = 0;
				int youHaveValue = _Global.Instance.GET_NORMAL_DIAMOND();
				_Global.Instance.SET_NORMAL_DIAMOND(youHaveValue - useValue);
			}
			if (0 < USE_PURCHASE_DIAMOND)
			{
				int useValue = USE_PURCHASE_DIAMOND;
				USE_PURCHASE_DIAMOND = 0;
				int youHaveValue = _Global.Instance.GET_PURCHASE_DIAMOND();
				_Global.Instance.SET_PURCHASE_DIAMOND(youHaveValue - useValue);
			}
			//
			_Global.Instance.SAVE(true);
			string senarioFlg = _SenarioPlayer.Instance.getSenarioFlg();
			// A "firstScene" flag routes to the story scene instead of MainGame.
			if (-1 != senarioFlg.IndexOf("firstScene"))
			{
				potal.changeScene("story");
				return;
			}
			potal.changeScene("MainGame");
		}
	}
}
