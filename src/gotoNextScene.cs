/*
 * Calling running changes scene to sceneFlow, which defaults to "title".
 */
using UnityEngine;

public class gotoNextScene : MonoBehaviour {

	public string sceneFlow = "title";
	
	public  void running(  ){
        PotalScript.Instance.changeScene(sceneFlow);
    }

}
