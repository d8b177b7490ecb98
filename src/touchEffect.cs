/*
 * Moves a Spine tap effect to the point where the primary mouse button was released. It then plays
 * it with a random rotation, a resolution-based scale and one of three animations.
 */
using UnityEngine;
using Spine;
using Spine.Unity;

public class touchEffect : MonoBehaviour
{
    private Camera _potalCamera;
    private bool _run = false;
    private int _index = 0;
    Vector3 _pos = new Vector3();

    // Use this for initialization
    void Start()
    {
        _potalCamera = Utility.getChildComponent<Camera>(null, "PotalCamera");
    }
    // Update is called once per frame
    void Update()
    {
        if (Input.GetMouseButtonUp(0))
        {
            _run = true;
            _pos = _potalCamera.ScreenToWorldPoint(Input.mousePosition);
            // Z is zeroed so the effect sits on the z=0 plane.
            _pos.z = 0f;
        }
        if (_run)
        {
            _run = false;

            gameObject.transform.position = _pos;

            Quaternion r = gameObject.transform.localRotation;
            r.eulerAngles = new Vector3(0f, 0f, Random.value * 360f);
            gameObject.transform.localRotation = r;

            float dW = Screen.currentResolution.width;
            float dH = Screen.currentResolution.height;
            float rW = 1334f;
            float rH = 750f;
            float rRW = rW / dW;
            float rRH = rH / dH;
            // The scale is the larger of 1334/width and 750/height, doubled: a 1334x750 screen
            // gives 2, and a 2668x1500 screen gives 1.
            float rate = rRH < rRW ? rRW : rRH;
            rate *= 2f;
            gameObject.transform.localScale = new Vector3(rate, rate, rate);

            SkeletonAnimation sk = GetComponent<SkeletonAnimation>();
            // This yields 1, 2 or 3 after the increment below.
            int n = (int)(Random.value * 999999f) % 3;
            n += 1;
            string name = "tap_animation_" + n;
            sk.state.SetAnimation(_index, name, false);
            // Tracks cycle from 0 to 9, so ten taps can overlap; the eleventh replaces the
            // animation on track 0.
            _index++;
            _index %= 10;
        }
    }
}
