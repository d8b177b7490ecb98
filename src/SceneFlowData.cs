/*
 * Plain data holder: a force flag plus name and parameter strings defaulting to empty.
 */
using UnityEngine;

public class SceneFlowData
{
    public bool force;
    public string name = string.Empty, param = string.Empty;
    public SceneFlowData() {}
}
