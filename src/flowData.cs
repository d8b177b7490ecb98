/*
 * Holds one dialogue step: two image names, speaker, body text, face icon and a result flag.
 */
using UnityEngine;
using UnityEngine.UI;
public class flowData
{
    public bool isResult;
    public string  image1;
    public string  image2;
    public string  actorName;
    public string  bodyText;
    public string  faceIcon;
}
