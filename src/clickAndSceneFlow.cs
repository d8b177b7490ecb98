using UnityEngine;
using UnityEngine.UI;

public class clickAndSceneFlow: MonoBehaviour{
	/// <summary>
	/// The scene name passed to changeScene on a click, settable per instance.
	/// </summary>
	public string sceneFlow = "title";

	void Update(){
		if (Input.GetMouseButtonDown(0)) {
			// Called on the frame the primary mouse button goes down.
			PotalScript.Instance.changeScene (sceneFlow);
		}
	}
}
