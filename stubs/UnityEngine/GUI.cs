// Stand-in for the Unity engine (UnityEngine), which no machine here has: immediate-mode GUI. Nothing is rendered;
// each control drawn in a frame is kept as a line of text, and a click is the left mouse button going down inside it.
using System.Collections.Generic;

namespace UnityEngine {

	public static class GUI {
		public static Color color = Color.white;
		static GUISkin defaultSkin = new GUISkin(), currentSkin = defaultSkin;
		static Vector2 offset;
		static Stack<Vector2> groups = new Stack<Vector2>();

		// The controls drawn in this frame: kind, rect on the screen, text or value
		public static List<string> screen = new List<string>();

		public static GUISkin skin {
			get => currentSkin;
			set => currentSkin = value ?? defaultSkin;
		}

		static bool Draw (string kind, ref Rect position, object content) {
			position.x += offset.x;
			position.y += offset.y;
			screen.Add($"{kind} ({position.x}, {position.y}, {position.width}, {position.height}) {content}");
			return Input.GetMouseButtonDown(0) && position.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
		}

		public static void Box (Rect position, string text) { Draw("Box", ref position, text); }
		public static void Label (Rect position, string text) { Draw("Label", ref position, text); }
		public static void Label (Rect position, GUIContent content) { Label(position, content.text); }
		public static bool Button (Rect position, string text) => Draw("Button", ref position, text);
		public static bool Toggle (Rect position, bool value, string text) => Draw("Toggle", ref position, text + ": " + value) ? !value : value;

		public static float HorizontalSlider (Rect position, float value, float leftValue, float rightValue) =>
			Draw("HorizontalSlider", ref position, value) ?
				Mathf.Clamp(leftValue + (Input.mousePosition.x - position.x) / position.width * (rightValue - leftValue), leftValue, rightValue) : value;

		public static void BeginGroup (Rect position) {
			groups.Push(offset);
			offset = new Vector2(offset.x + position.x, offset.y + position.y);
		}

		public static void EndGroup () { offset = groups.Pop(); }
	}

	public class GUIContent {
		public string text;

		public GUIContent (string text, string tooltip) { this.text = text; }
	}

	public class GUISkin {
		public GUIStyle box = new GUIStyle(), label = new GUIStyle(), toggle = new GUIStyle();
	}

	public class GUIStyle {
		public int fontSize;
		public FontStyle fontStyle;
		public TextAnchor alignment;
		public bool wordWrap;
	}

	public enum FontStyle { Normal, Bold }

	public enum TextAnchor { UpperLeft, UpperRight }

	public static class GUIUtility {
		public static int hotControl;
	}
}
