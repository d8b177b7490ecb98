/*
 * Holds two flags for the story canvas. _endStep is 0, becomes 1 after finishAnim and -1 after
 * resetEndStep; _spriteStep moves 0, 1, -1 the same way through its own methods. Awake resets both
 * to 0.
 */
using UnityEngine;

public class storyCanvasScript : MonoBehaviour
{
    int _endStep = 0;
    int _spriteStep = 0;
    public void Awake()
    {
        _endStep = 0;
        _spriteStep = 0;
    }

    /////////////////////////////////////////////////////////////////////////////
    //	アニメーション終了
    //////////////////////////////////////////////////////////////////////////////
    public void finishAnim()
    {
        // Only 0 moves to 1, so after resetEndStep further finishAnim calls are ignored until
        // Awake runs again.
        if (_endStep == 0)
        {
            _endStep = 1;
        }
    }

    //////////////////////////////////////////////////////////////////////////////
    //	終了チェック
    //////////////////////////////////////////////////////////////////////////////
    public bool isFinishAnim()
    {
        return (_endStep == 1);
    }

    public void resetEndStep()
    {
        _endStep = -1;
    }

    public void spriteStep()
    {
        _spriteStep = 1;
    }

    public bool isSpriteStep()
    {
        return (_spriteStep == 1);
    }

    public void resetSpriteStep()
    {
        _spriteStep = -1;
    }
}
