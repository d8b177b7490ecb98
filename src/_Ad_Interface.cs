/// <summary>
/// 広告1つ分の共通口。_AdSelectManager が今開いている広告をこれで持つ。
/// </summary>
public abstract class _Ad_Interface
{
	public abstract void destroyAd();
	public abstract int getWidth();		// 画面ピクセル
	public abstract int getHeight();
}
