/*
 * Stores the entered names through decideName, then opens MainGameStep1 with a forced prologue
 * scenario parameter.
 */
using UnityEngine;

public class rootNameInput : MonoBehaviour
{
	public void gotoNextScene()
	{
		NameInputCore nameInputCore = this.gameObject.GetComponent<NameInputCore>();
		if (nameInputCore.decideName())
		{
			PotalScript.Instance.changeScene("MainGameStep1", Color.black, "forceSenario=prologue,0,0", false);
		}
	}
}
