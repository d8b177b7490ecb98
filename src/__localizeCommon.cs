/*
 * 言語によらない共通設定: ゲーム名と Resources 内のファイル名（拡張子なし）。
 */
public static class __localizeCommon
{
	/// <summary>
	/// Names inside Resources have no extension and are loaded through the resource helpers.
	/// </summary>
	public const string GameName = "koigame";

	/// <summary>シナリオごとの効果音・BGMのフォルダ</summary>
	public const string DEF_PATH = "sound/";

	/// <summary>
	/// The xlsx/ entries are data tables kept under a folder of that name.
	/// </summary>
	public const string FILENAME_xlsx_heroine_name = "xlsx/heroine_name";
	public const string FILENAME_xlsx_TOPLEVEL = "xlsx/TOPLEVEL";
	public const string FILENAME_xlsx_chara = "xlsx/chara";
	public const string FILENAME_xlsx_top = "xlsx/top";
	public const string FILENAME_xlsx_shop = "xlsx/shop";
	public const string FILENAME_xlsx_story_end = "xlsx/story_end";
	public const string FILENAME_xlsx_lucky_share = "xlsx/lucky_share";
	/// <summary>
	/// The constant's name repeats its prefix, but the path is "xlsx/clear_share"; the constant
	/// must be used by this name.
	/// </summary>
	public const string FILENAME_xlsx_xlsx_clear_share = "xlsx/clear_share";
	public const string FILENAME_xlsx_FAQ = "xlsx/FAQ";
	public const string FILENAME_xlsx_KIYAKU = "xlsx/KIYAKU";
	public const string FILENAME_xlsx_HOWTO = "xlsx/HOWTO";
	public const string FILENAME_xlsx_TOKUSYO = "xlsx/TOKUSYO";
	public const string FILENAME_xlsx_END = "xlsx/END";
	public const string FILENAME_xlsx_CHARA_RE = "xlsx/CHARA_RE";
	public const string FILENAME_image_list = "image_list";
	/// <summary>
	/// The scenario list that initSenarioNumber loads and scans line by line.
	/// </summary>
	public const string FILENAME_senario_list = "senario_list";
}
