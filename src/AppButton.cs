/*
 * Opens the game list web page when a UI button calls it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
public class AppButton : MonoBehaviour
{
    public void openSeldeliaGamelistUrl()
    {
		Application.OpenURL(localizeText.QUALEREX_GAMELIST_URL);
    }
}
