/*
 * 禁則処理つきの改行: テキストボックスの幅とフォントサイズから1行の文字数を決めて改行を入れる。
 * 閉じ括弧・句読点・小書きの仮名などは行頭に置かず前の行の末尾へ、開き括弧は行末に置かず次の行へ送る。
 * 元からある改行はそのまま残す。
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class KINSOKU
{
	/// <summary>行頭に来てはいけない文字</summary>
	private const string HEAD_NG = "、。，．,.・：；:;？！?!」』）］｝〕〉》】)]}’”ー～…‥ぁぃぅぇぉっゃゅょゎァィゥェォッャュョヮヵヶ";
	/// <summary>行末に来てはいけない文字</summary>
	private const string TAIL_NG = "「『（［｛〔〈《【([{‘“";

	/// <summary>
	/// With no box, a width of zero or less, or a font size of zero or less, the text comes back
	/// unchanged.
	/// </summary>
	public static string chk(string text, GameObject textBox)
	{
		if (null == textBox)
		{
			return text;
		}
		float width = textBox.GetComponent<RectTransform>().sizeDelta.x;
		int fontSize = textBox.GetComponent<Text>().fontSize;
		if (width <= 0f || fontSize <= 0)
		{
			return text;
		}
		// The characters per line are the width divided by the font size, and never less than 1.
		// For example, width 1000 and font size 40 give 25.
		int max = Math.Max(1, (int)(width / fontSize));

		StringBuilder result = new StringBuilder();
		string[] paragraphs = text.Split('\n');
		for (int p = 0; p < paragraphs.Length; p++)
		{
			if (0 < p)
			{
				result.Append('\n');
			}
			string rest = paragraphs[p];
			while (max < rest.Length)
			{
				int n = max;
				//	行頭禁則: 次の行頭に来る文字をこの行へ追い込む
				while (n < rest.Length && 0 <= HEAD_NG.IndexOf(rest[n]))
				{
					// This can push n past max, so a line may end up longer than max.
					n++;
				}
				//	行末禁則: 行末の開き括弧を次の行へ送る
				while (1 < n && 0 <= TAIL_NG.IndexOf(rest[n - 1]))
				{
					// Stopping at 1 means each line keeps at least one character, so the loop
					// always makes progress.
					n--;
				}
				// If the adjustment reaches the end, the whole remainder stays on one line.
				if (rest.Length <= n)
				{
					break;
				}
				result.Append(rest, 0, n).Append('\n');
				rest = rest.Substring(n);
			}
			result.Append(rest);
		}
		return result.ToString();
	}
}
