/*
 * Does the engine's and the web page's part for TurtleRenderer: creates what the scene would hold,
 * sends Start, answers the page's OnUnityReady with Load of the link's ?p= text, then runs a frame
 * for each command read from standard input and prints what the GUI drew.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;

public class Host {
	const string Usage = "commands: click X Y | type X Y TEXT | drag X1 Y1 X2 Y2 | wait N | save FILE";

	public TurtleRenderer renderer = new TurtleRenderer();
	string link;

	public Host(string link) {
		this.link = link;
		Screen.width = 1024;
		Screen.height = 768;
		renderer.MaterialX = new Material();
		renderer.VertexColour = new Material();
		renderer.camera = new GameObject();
		Application.page = OnPage;
		Send("Start");
	}

	void OnPage(string functionName, object[] args) {
		int index = link == null ? -1 : link.IndexOf("?p=");
		if (functionName == "OnUnityReady" && index >= 0) {
			Send("Load", link.Substring(index + 3));
		}
	}

	// The messages are private, so the engine calls them by name.
	void Send(string message, params object[] args) {
		typeof(TurtleRenderer).GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(renderer, args);
	}

	// One frame, with the GUI's input pass and then its repaint pass, as the engine runs them.
	void Frame() {
		Send("Update");
		Send("OnRenderObject");
		Send("OnGUI");
		GUI.click = null;
		GUI.typed = null;
		GUI.drawn.Clear();
		Send("OnGUI");
	}

	void Press(string x, string y) {
		Input.leftButton = true;
		Input.mousePosition = new Vector3(float.Parse(x), Screen.height - float.Parse(y), 0);
	}

	// The button comes up, and the next frame sees it.
	void Release() {
		Input.leftButton = false;
		Frame();
	}

	public string Run(string line) {
		string[] w = line.Split(' ');
		switch (w[0]) {
		case "click":
			Press(w[1], w[2]);
			GUI.click = new Vector2(float.Parse(w[1]), float.Parse(w[2]));
			Frame();
			Release();
			break;
		case "type":
			GUI.click = new Vector2(float.Parse(w[1]), float.Parse(w[2]));
			GUI.typed = string.Join(" ", w, 3, w.Length - 3);
			Frame();
			break;
		case "drag":
			Press(w[1], w[2]);
			Frame();
			Press(w[3], w[4]);
			Frame();
			Release();
			break;
		case "wait":
			for (int n = int.Parse(w[1]); n > 0; n--) {
				Frame();
			}
			break;
		case "save":
			Save(w[1]);
			return "saved " + w[1];
		default:
			return Usage;
		}
		Vector3 c = renderer.camera.transform.position;
		return string.Join("\n", GUI.drawn) + "\nCamera: " + c.x + ", " + c.y + ", " + c.z;
	}

	// A binary PPM, top row first.
	void Save(string file) {
		RenderTexture t = renderer.textureZ;
		byte[] data = new byte[t.width * t.height * 3];
		for (int y = 0; y < t.height; y++) {
			for (int x = 0; x < t.width; x++) {
				uint p = t.pixels[(t.height - 1 - y) * t.width + x];
				int i = (y * t.width + x) * 3;
				data[i] = (byte)(p >> 16);
				data[i + 1] = (byte)(p >> 8);
				data[i + 2] = (byte)p;
			}
		}
		using (FileStream f = File.Create(file)) {
			byte[] header = System.Text.Encoding.ASCII.GetBytes("P6\n" + t.width + " " + t.height + "\n255\n");
			f.Write(header, 0, header.Length);
			f.Write(data, 0, data.Length);
		}
	}

	public static void Main(string[] args) {
		Host host = new Host(args.Length > 0 ? args[0] : null);
		Console.WriteLine(host.Run("wait 1"));
		string line;
		while ((line = Console.ReadLine()) != null) {
			try {
				Console.WriteLine(host.Run(line));
			} catch (FormatException) {
				Console.WriteLine(Usage);
			} catch (IndexOutOfRangeException) {
				Console.WriteLine(Usage);
			}
		}
	}
}
