/*
 * Hands this scene's fade panel and app-end popup to the PotalScript singleton at scene start.
 */
using UnityEngine;
using UnityEngine.UI;

public class POTAL_MARK_SCRIPT : MonoBehaviour
{
	public GameObject _fadePanel = null;
	public GameObject _AppEndPopup = null;
	//
	private void Start()
	{
		PotalScript.Instance._fadePanel = this._fadePanel;
		PotalScript.Instance._AppEndPopup = this._AppEndPopup;
	}
}
