/*
 * Lets the player set the heroine's family and given names in two input fields and stores them in
 * _Global. Start loads a comma-separated name table into two lists and then fills the fields from
 * _Global. If a stored name is empty, the field uses the table's first row instead. randomName
 * draws new names from the lists. checkNameRule validates the fields and opens the error or
 * success popup, and decideName copies the fields into _Global. Popups open and close by toggling
 * the "open" bool on their Animator.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NameInputCore : MonoBehaviour
{
	public Text _errorText = null;
	public GameObject _errorPopup = null;
	public GameObject _successPopup = null;
	public InputField InputField1 = null;
	public InputField InputField2 = null;
	/// <summary>
	/// Filled in Start with one entry per table row, empty ones included. randomName takes its
	/// index modulo Count, so this list must not be empty when it runs.
	/// </summary>
	private List<string> familyNameList = new List<string>();
	private List<string> nameList = new List<string>();

    // ================================================================

    private void UI(GameObject obj, bool flg)
	{
		obj.GetComponent<Animator>().SetBool("open", flg);
	}

    // ================================================================

    public void randomName()
	{
		const int limit = 20;
		int count = limit;
		string bef1 = this.InputField1.text;
		string bef2 = this.InputField2.text;
		// count starts at 20 and is pre-decremented, so at most 19 draws are tried. If none
		// qualifies, both fields keep their old text.
		while (0 < --count)
		{
			// Random.value lies in [0,1], so the product truncates to 0..9999 before the modulo;
			// e.g. 0.5 gives 4999, which with 30 names picks index 19.
			string f = this.familyNameList[(int)(UnityEngine.Random.value * 9999f) % this.familyNameList.Count];
			string n = this.nameList[(int)(UnityEngine.Random.value * 9999f) % this.nameList.Count];
			// A draw is rejected if either part equals the current field text or is empty, so an
			// accepted draw changes both fields.
			if (f.Equals(bef1))
			{//同じは駄目
				continue;
			}
			else if (n.Equals(bef2))
			{
				continue;
			}
			else if (0 >= f.Length)
			{
				continue;
			}
			else if (0 >= n.Length)
			{
				continue;
			}
			this.InputField1.text = f;
			this.InputField2.text = n;
			break;
		}
	}

    // ================================================================

    public bool checkNameRule()
	{
		// Checks stop at the first failure, each showing its own localizeText.error entry, in this
		// order: empty family name, empty given name, combined length over nameLimit, forbidden
		// characters.
		string fn = this.InputField1.text;
		string n = this.InputField2.text;
		string nameText = fn + n;
		if (0 >= fn.Length)
		{
			this._errorText.text = localizeText.error[0];
			UI(this._errorPopup, true);
			return false;
		}
		if (0 >= n.Length)
		{
			this._errorText.text = localizeText.error[1];
			UI(this._errorPopup, true);
			return false;
		}
		if (localizeText.nameLimit < nameText.Length)
		{
			this._errorText.text = localizeText.error[2];
			UI(this._errorPopup, true);
			return false;
		}
		// ファイルパス禁止文字
		string afterNameText = nameText;
		const char sChar = '\0';
		char[] fileNameChars = Path.GetInvalidFileNameChars();
		char[] pathChars = Path.GetInvalidPathChars();
		string[] ngStr =
		{
			"　" , " " , "\"" , "!" , "#" , "$" , "%" , "&" , "'" , "(" , ")" , "=" , "~" , "|" , "-" , "^" ,
			"\\" , "`" , "@" , "{" , "[" , "+" , ";" , "*" , ":" , "}" , "]" , "<" , "," , "." , ">" , "." , "?" ,
			"/" , "_" , "！" , "”" , "＃" , "＄" , "％" , "＆" , "’" , "（" , "）" , "＝" , "～" , "＾" , "｜" , "￥" ,
			"｛" , "「" , "｀" , "＠" , "｝" , "」" , "＊" , "：" , "＋" , "；" , "＿" , "￥" , "？" , "・" , "＞" , "。" , "＜" , "、"
		};
		// Listed symbols are deleted and the platform's invalid file-name and path characters
		// become '\0'. Any such character therefore changes the string, and the mismatch below
		// rejects the name.
		foreach (string ng in ngStr)
		{
			afterNameText = afterNameText.Replace(ng, string.Empty);
		}
		foreach (char fileNameChar in fileNameChars)
		{
			afterNameText = afterNameText.Replace(fileNameChar, sChar);
		}
		foreach (char pathChar in pathChars)
		{
			afterNameText = afterNameText.Replace(pathChar, sChar);
		}
		if (!nameText.Equals(afterNameText))
		{
			this._errorText.text = localizeText.error[3];
			UI(this._errorPopup, true);
			return false;
		}
		//
		UI(this._successPopup, true);
		//
		return true;
	}

    // ================================================================

    public void closeErrorPopup()
	{
		UI(this._errorPopup, false);
	}

    // ================================================================

    public bool decideName()
	{
		// No validation happens here, and the method always returns true.
		_Global.Instance._heroineFamilyName = this.InputField1.text;
		_Global.Instance._heroineName = this.InputField2.text;
		//
		return true;
	}

    // ================================================================

    public void closeSuccessPopup()
	{
		UI(this._successPopup, false);
	}

    // ================================================================

    public void resetInputField()
	{
		// An empty stored name is replaced by the table's first row, which is written back into
		// _Global before being shown.
		if (_Global.Instance._heroineFamilyName.Length <= 0)
		{
			_Global.Instance._heroineFamilyName = this.familyNameList[0];
		}
		if (_Global.Instance._heroineName.Length <= 0)
		{
			_Global.Instance._heroineName = this.nameList[0];
		}
		this.InputField1.text = _Global.Instance._heroineFamilyName;
		this.InputField2.text = _Global.Instance._heroineName;
	}

    // ================================================================

    private void Start ()
	{
		// ランダム名
		string text = Utility.LOAD(__localizeCommon.FILENAME_xlsx_heroine_name);
		// Column 0 feeds the family names and column 1 the given names, so both lists grow by one
		// per row and stay index-aligned.
		string[] rows = text.Split('\n');
		foreach (string row in rows)
		{
			string[] columns = row.Split(',');
			this.familyNameList.Add(Utility.LIST_ITEM(columns, 0));
			this.nameList.Add(Utility.LIST_ITEM(columns, 1));
		}
		// ---
		resetInputField();
	}

    // ================================================================

    public void buttonOK()
	{
		// The result is discarded; checkNameRule opens the matching popup itself.
		checkNameRule();
	}
}
