/*
 * On the first Update, sends the portal parameter plus ":loadSenario" to MainGameStep2 via the
 * loading screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class rootMainGameStep1 : MonoBehaviour
{
    private bool _flg = true;

	// ================================================================

	void Update()
	{
		PotalScript potal = PotalScript.Instance;
		string arg = potal.getParam();
		if (this._flg)
		{
			this._flg = false;
			potal.setViaLoading(true);
			potal.changeScene("MainGameStep2", Color.black, arg + ":loadSenario", false);
		}
	}
}
