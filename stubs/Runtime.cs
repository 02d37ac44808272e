/*
 * Stand-in for the engine's (Unity's) scene objects, log, page bridge, input, screen and
 * immediate-mode GUI, with only the members that src/ calls, plus the fields that the host (the
 * example that does the engine's part) sets and reads. Not the engine: nothing here runs a frame.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine {

	public class MonoBehaviour {
	}

	public class GameObject {
		public Transform transform = new Transform();
	}

	public class Transform {
		public Vector3 position;
		public Vector3 forward = Vector3.forward;

		public void LookAt(Vector3 worldPosition) {
			Vector3 d = worldPosition + -position;
			forward = d * (1 / Mathf.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z));
		}
	}

	public static class Debug {
		public static void Log(object message) {
			Console.Error.WriteLine(message);
		}
	}

	public static class Application {
		// Set by the host: the web page's part, which receives each call.
		public static Action<string, object[]> page;

		public static void ExternalCall(string functionName, params object[] args) {
			if (page != null) {
				page(functionName, args);
			}
		}
	}

	public static class Input {
		// Set by the host; the position counts y up from the bottom of the screen.
		public static bool leftButton;
		public static Vector3 mousePosition;

		public static bool GetMouseButton(int button) {
			return button == 0 && leftButton;
		}
	}

	public static class Screen {
		public static int width, height;
	}

	public static class GUI {
		// Set by the host for one pass: the point clicked (y down), and the text typed into the
		// field or area under it.
		public static Vector2? click;
		public static string typed;
		// What was drawn, one line a widget: kind, rect and text.
		public static List<string> drawn = new List<string>();

		static Vector2 offset;
		static Rect? clip;

		static Rect Draw(string kind, Rect r, string text) {
			r.x += offset.x;
			r.y += offset.y;
			if (clip == null || (r.y + r.height > clip.Value.y && r.y < clip.Value.y + clip.Value.height)) {
				drawn.Add(kind + " (" + r.x + ", " + r.y + ", " + r.width + ", " + r.height + ") " + text);
			}
			return r;
		}

		static bool Hit(Rect r) {
			return click != null && click.Value.x >= r.x && click.Value.x < r.x + r.width && click.Value.y >= r.y && click.Value.y < r.y + r.height;
		}

		static string Edit(string kind, Rect position, string text) {
			return Hit(Draw(kind, position, text)) && typed != null ? typed : text;
		}

		public static void Box(Rect position, string text) {
			Draw("Box", position, text);
		}

		public static void Label(Rect position, string text) {
			Draw("Label", position, text);
		}

		public static bool Button(Rect position, string text) {
			return Hit(Draw("Button", position, text));
		}

		public static string TextField(Rect position, string text) {
			return Edit("TextField", position, text);
		}

		public static string TextArea(Rect position, string text) {
			return Edit("TextArea", position, text);
		}

		// Widgets inside are placed relative to position, scrolled, and left out where they fall
		// outside it.
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical) {
			offset = new Vector2(position.x - scrollPosition.x, position.y - scrollPosition.y);
			clip = position;
			return scrollPosition;
		}

		public static void EndScrollView() {
			offset = Vector2.zero;
			clip = null;
		}
	}
}
