/*
 * 画面に出す文言と、言語ごとに変わる設定値（langID 0 = 日本語）。
 * "[N]" "[R]" "[サブタイトル]" は呼び出し側で差し替える目印。
 */
public static class localizeText
{
	/// <summary>
	/// Selects the language; the comment above says 0 means Japanese.
	/// </summary>
	public const int langID = 0;
	public const string BUNDLE_ID = "jp.example.koigame";
	public const string QUALEREX_GAMELIST_URL = "https://example.com/games/";

	//	名前入力
	public const int nameLimit = 10;
	/// <summary>
	/// Messages for name-entry errors; callers pick one by its position in the array.
	/// </summary>
	public static readonly string[] error =
	{
		"苗字を入力してください。",
		"名前を入力してください。",
		"名前が長すぎます。",
		"使用できない文字が含まれています。",
	};

	//	本編
	/// <summary>1ミリ秒あたりに表示する文字数</summary>
	public const float mainGameMessageSpeed = 0.04f;
	/// <summary>
	/// Size of the main-game message text.
	/// </summary>
	public const int mainGameMessageFontSize = 32;
	/// <summary>この好感度以上でハッピーエンド</summary>
	public const int KOUKANDO_Threshold = 10;

	/// <summary>案内役のアクター名</summary>
	public const string KOTONE_NAME = "kotone";

	//	横長画像一覧のキー
	public const string VIEWIMAGELIST_NO_SELECT = "NO_SELECT";
	/// <summary>
	/// Keys for the wide image list; the scene keys are matched as they are written here.
	/// </summary>
	public const string VIEWIMAGELIST_SCENE_START = "scene_start";
	public const string VIEWIMAGELIST_SCENE_END = "scene_end";
	public const string VIEWIMAGELIST_PROLOGUE_START = "prologue_start";
	public const string VIEWIMAGELIST_LAST_SCENE = "last_scene";
	public const string VIEWIMAGELIST_HAPPYEND = "happy_end_still";
	public const string VIEWIMAGELIST_DIAMOND_CURE = "diamond_cure";

	/// <summary>0: 回復までの残り時間（時, 分, 秒）</summary>
	public static readonly string[] text =
	{
		"{0}:{1:D2}:{2:D2}",
	};

	//	メッセージ
	public const string END_MESSAGE = "アプリを終了しますか？";
	public const string DL_CHECK = "追加データのダウンロードが必要です。\nWi-Fi環境でのダウンロードをおすすめします。";
	public const string DL_BUTTON_TEXT = "ダウンロード";
	public const string STORAGE_ERROR = "端末の空き容量が足りません。\n空き容量を確保してから再度お試しください。";
	public const string DOWNLOAD_ERROR = "ダウンロードに失敗しました。\n通信環境を確認して再度お試しください。";
	/// <summary>
	/// The caller replaces "[N]" with a name before showing this text.
	/// </summary>
	public const string KOI_START = "[N]との恋を始めますか？";
	public const string SUBTITLE = "～[サブタイトル]～";
	public const string SNS_CANCEL = "シェアをキャンセルしました。";
	public const string ERROR_SHARE = "[N]でシェアできませんでした。";
	public const string INSENTIVE_ERROR = "動画を再生できませんでした。\n時間をおいて再度お試しください。";
	public const string MAIL_SEND_SUCCESS = "メールを送信しました。[R]ありがとうございました。";
	public const string MAIL_SEND_FAILED = "メールを送信できませんでした。";
	/// <summary>
	/// The caller replaces "[R]" with a line break and "[N]" with the number of diamonds added.
	/// </summary>
	public const string PURCAHSE_MESSAGE = "ご購入ありがとうございます。[R]ダイヤを[N]個追加しました。";
	public const string PURCAHSE_CANCEL_MESSAGE = "購入をキャンセルしました。";
	public const string PURCAHSE_ERROR_MESSAGE = "購入できませんでした。\n時間をおいて再度お試しください。";
}
