// Stand-in for the Unity engine (not Unity itself): immediate-mode GUI that records, each frame,
// the controls OnGUI draws (a texture with the left edge of its rect). A click the host queues (by
// a control's text or its number) makes that button return true, or that toggle flip, in the next
// frame; typed text becomes the value of a text or password field. Layout calls only nest.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Control
	{
		public string Kind, Text, Where;
		public override string ToString() { return Kind + " \"" + Text + "\"" + Where; }
	}

	public class GUILayoutOption { }

	public static class GUI
	{
		public delegate void WindowFunction(int id);
		public static List<Control> Controls = new List<Control>();
		private static List<Control> _drawing = new List<Control>();
		private static string _click;
		private static readonly Dictionary<int, string> Typed = new Dictionary<int, string>();

		public static GUISkin skin { get; set; }
		public static Color color { get; set; }

		/// <summary>The host clicks the control with this text or this number in the next frame.</summary>
		public static void Click(string textOrNumber) { _click = textOrNumber; }

		/// <summary>The host types into the field with this number.</summary>
		public static void Type(int number, string text) { Typed[number] = text; }

		internal static void BeginFrame() { _drawing = new List<Control>(); }

		internal static void EndFrame()
		{
			Controls = _drawing;
			_click = null;
			Typed.Clear();
		}

		internal static bool Record(string kind, string text, string where = "")
		{
			_drawing.Add(new Control { Kind = kind, Text = text, Where = where });
			bool clickable = kind == "button" || kind.StartsWith("toggle");
			bool hit = clickable && _click != null && (_click == text || _click == (_drawing.Count - 1).ToString());
			if (hit) _click = null;
			return hit;
		}

		internal static string Field(string kind, string value, char? mask)
		{
			int number = _drawing.Count;
			if (Typed.ContainsKey(number)) value = Typed[number];
			Record(kind, mask.HasValue ? new string(mask.Value, value.Length) : value);
			return value;
		}

		public static void Label(Rect position, string text) { Record("label", text); }
		public static bool Button(Rect position, string text) { return Record("button", text); }
		public static void DrawTexture(Rect position, Texture image) { Record("texture", image == null ? "" : image.name, " x " + (int)position.x); }
		public static void BeginGroup(Rect position) { }
		public static void EndGroup() { }

		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
		{
			Record("window", text);
			func(id);
			return clientRect;
		}
	}

	public static class GUILayout
	{
		private static readonly GUILayoutOption Option = new GUILayoutOption();
		public static GUILayoutOption Width(float width) { return Option; }
		public static GUILayoutOption ExpandWidth(bool expand) { return Option; }
		public static GUILayoutOption ExpandHeight(bool expand) { return Option; }

		public static void Label(string text, params GUILayoutOption[] options) { GUI.Record("label", text); }
		public static void Label(Texture image, params GUILayoutOption[] options) { GUI.Record("texture", image.name); }
		public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Record("button", text); }
		public static bool Button(string text, string style, params GUILayoutOption[] options) { return GUI.Record("button", text); }
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return GUI.Record("toggle " + (value ? "[x]" : "[ ]"), text) ? !value : value; }
		public static string TextField(string text, params GUILayoutOption[] options) { return GUI.Field("textfield", text, null); }
		public static string PasswordField(string password, char maskChar, params GUILayoutOption[] options) { return GUI.Field("password", password, maskChar); }

		public static void BeginArea(Rect screenRect) { }
		public static void BeginArea(Rect screenRect, string text, string style) { }
		public static void EndArea() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static void FlexibleSpace() { }
		public static void Space(float pixels) { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }
	}
}
