/*
 * 広告・ストアまわりの共通設定（値は仮のもの）。
 */
public static class __localizeCommonAd
{
	/// <summary>シェアやレビューで案内するストアのページ</summary>
	public const string storeURL = "https://example.com/store/koigame";
	/// <summary>広告をテスト表示にする端末ID</summary>
	public const string NORRETRA_TEST_DEVICE = "TEST_DEVICE_ID";
}
