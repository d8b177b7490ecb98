/*
 * Stacks the children top to bottom, each placed at the summed heights of those above it. It then
 * sizes the content to width 1334 and the total height, and scrolls back to the top.
 */
using UnityEngine;

public class endrollLayout : MonoBehaviour
{
    public GameObject _scrollView = null;

    public void updateContentSize()
    {
        float totalHeight = 0;
        Transform t = transform;
        for (int n = t.childCount, i = 0; i < n; i++)
        {
            Transform child = t.GetChild(i);
            RectTransform rt = child.GetComponent<RectTransform>();

            rt.localPosition = new Vector3(0, -totalHeight, 0);
            rt.anchoredPosition = new Vector2(0, -totalHeight);

            // Heights 750, 720 and 750 give positions 0, -750 and -1470 and a total of 2220.
            totalHeight += rt.sizeDelta.y;
        }
        RectTransform selfRT = GetComponent<RectTransform>();
        selfRT.sizeDelta = new Vector2(1334, totalHeight);

        UnityEngine.UI.ScrollRect sr = _scrollView.GetComponent<UnityEngine.UI.ScrollRect>();
        sr.verticalNormalizedPosition = 1.0f;
    }


}
