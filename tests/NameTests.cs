/*
 * Checks name entry: each broken rule shows localizeText.error at its index and keeps the first
 * row of the heroine-name sheet, and a valid name is saved and leads through loading into the
 * prologue.
 */
using UnityEngine.UI;
using Xunit;

public class NameTests
{
	[Theory]
	[InlineData("", "美咲", 0)]
	[InlineData("佐藤", "", 1)]
	[InlineData("佐藤佐藤佐藤", "美咲美咲美咲", 2)]
	[InlineData("佐 藤", "美咲", 3)]
	[InlineData("佐藤", "美咲！", 3)]
	public void ABrokenRuleShowsItsErrorAndSavesNothing(string family, string given, int error)
	{
		Play.Fresh();
		Play.Open("nameInput");
		// Cases: an empty family name gives error 0, an empty given name error 1, too long error
		// 2, and a space or "！" error 3.
		Play.Do("type InputField1 " + family, "type InputField2 " + given, "tap buttonOK");
		Assert.True(Play.Open_("errorPopup"));
		Assert.False(Play.Open_("successPopup"));
		Assert.Equal(localizeText.error[error], Play.Get<Text>("errorText").text);
		string[] first = Utility.LOAD_LINE(__localizeCommon.FILENAME_xlsx_heroine_name, 0);
		Assert.Equal(first[0] + first[1], _Global.Instance._heroineFamilyName + _Global.Instance._heroineName);
	}

	[Fact]
	public void AGoodNameIsSavedAndStartsThePrologue()
	{
		Play.Fresh();
		Play.Open("nameInput");
		string[] first = Utility.LOAD_LINE(__localizeCommon.FILENAME_xlsx_heroine_name, 0);
		Assert.Equal(first[0], Play.Get<InputField>("InputField1").text);
		// randomName must pick a family name from the sheet other than the first row's.
		Play.Do("tap randomName");
		var family = Play.Get<InputField>("InputField1").text;
		Assert.NotEqual(first[0], family);
		Assert.Contains(family + ",", Utility.LOAD(__localizeCommon.FILENAME_xlsx_heroine_name));
		Play.Do("type InputField2 花子", "tap buttonOK");
		Assert.True(Play.Open_("successPopup"));
		Play.Do("tap gotoNextScene");
		Play.Wait(1);
		Assert.Equal(family, _Global.Instance._heroineFamilyName);
		Assert.Equal("花子", _Global.Instance._heroineName);
		Assert.Equal("loading", Play.Scene);
		Assert.Equal("prologue", _SenarioPlayer.Instance.getSenarioStepInfo().actorName);
	}
}
