// Stand-in for the Unity engine's UI components (UnityEngine.UI): not the engine, just enough for the scripts to run.
using System;
using System.Text.RegularExpressions;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public abstract class Graphic : MonoBehaviour
	{
		public Color color = Color.white;

		internal virtual Texture mainTexture { get { return null; } }

		// Sizes the RectTransform to the pixel size of the texture shown.
		public virtual void SetNativeSize()
		{
			Texture t = mainTexture;
			if (t != null) ((RectTransform)transform).sizeDelta = new Vector2(t.width, t.height);
		}
	}

	public class Image : Graphic
	{
		public Sprite sprite;
		/// <summary>
		/// SetNativeSize uses the whole texture behind the sprite here. Unity's Image uses the
		/// sprite's own rect divided by its pixels per unit, which is smaller for a sprite cut from
		/// an atlas.
		/// </summary>
		internal override Texture mainTexture { get { return sprite == null ? null : sprite.texture; } }
	}

	public class RawImage : Graphic
	{
		public Texture texture;
		internal override Texture mainTexture { get { return texture; } }
	}

	public class Text : Graphic
	{
		static readonly Regex Tags = new Regex("</?(color|b|i|size)(=[^>]*)?>");

		public string text = string.Empty;
		public int fontSize = 14;

		// Lines after wrapping at (width / fontSize) characters, times fontSize * 1.2; rich-text tags take no room.
		public float preferredHeight
		{
			get
			{
				string s = Tags.Replace(text ?? string.Empty, string.Empty);
				if (s.Length == 0) return 0f;
				float w = ((RectTransform)transform).sizeDelta.x;
				int per = w > 0 ? Math.Max(1, (int)(w / fontSize)) : int.MaxValue;
				int lines = 0;
				foreach (string l in s.Split('\n')) lines += l.Length == 0 ? 1 : (l.Length - 1) / per + 1;
				return lines * fontSize * 1.2f;
			}
		}
	}

	public class Selectable : MonoBehaviour
	{
		public bool interactable = true;
		public Graphic targetGraphic;
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class InputField : Selectable
	{
		public string text = string.Empty;
	}

	public class Slider : Selectable
	{
		public float value;
	}

	public class ScrollRect : MonoBehaviour
	{
		public Vector2 normalizedPosition;
		public float verticalNormalizedPosition
		{
			get { return normalizedPosition.y; }
			set { normalizedPosition = new Vector2(normalizedPosition.x, value); }
		}
	}

	public class GridLayoutGroup : MonoBehaviour
	{
		public Vector2 cellSize = new Vector2(100f, 100f);
	}
}
