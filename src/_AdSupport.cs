using UnityEngine;

public static class _AdSupport
{
	/// <summary>
	/// 広告の1単位(dp)あたりの画面ピクセル数。画面は高さ750の基準で組んであるので、
	/// 基準の1ピクセル = 広告の1単位とする（例：高さ1500の画面なら2.0）。
	/// </summary>
	public static float getScreenScale()
	{
		return Screen.height / 750f;
	}
}
