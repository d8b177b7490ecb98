/*
 * Plain holder for a chapter number, script number and actor name.
 */
using UnityEngine;

public class SenarioStepInfo
{
    public int capterNumber = 0;
    public int scriptNumber = 0;
    public string actorName = string.Empty;

    public SenarioStepInfo()
    {
    }
}
