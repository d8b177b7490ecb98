/*
 * 横長画像一覧の1行分: どのアクターのどの場面で、奥と手前にどの画像を出すか。
 */
public class viewImageListUnit
{
	/// <summary>
	/// Fields start empty, not null.
	/// </summary>
	public string actor = string.Empty;
	public string scene = string.Empty;
	public string backImage = string.Empty;
	public string frontImage = string.Empty;
}
