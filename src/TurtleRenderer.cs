/*
 * Runs a Unity scene around a Turtle object. Start creates a 4096x4096 render texture, hands it to
 * the Turtle and binds it to MaterialX. Each Update then advances the turtle by the current speed
 * while simulating, and turns mouse drags into clamped camera orbits. OnRenderObject draws that
 * texture as a stack of 256 quads, each showing one tile of a 16 by 16 grid. OnGUI builds side
 * panels that edit the tape, program and speed, plus a share dialog that replaces the panels and
 * loads a pasted link through Load.
 */
using UnityEngine;

public class TurtleRenderer : MonoBehaviour {
	
	public RenderTexture textureZ;
	private Turtle turtle;
	/// <summary>
	/// Text shown in the Tape Length field, kept apart from turtle.TapeSize so a rejected entry
	/// stays visible while the turtle keeps its last valid size.
	/// </summary>
	private string tapeLength;
	private string tapeStates;
	/// <summary>
	/// Set when the last edit of the matching field was rejected; it only adds (!) to the label.
	/// </summary>
	private bool invalidTapeLength = false;
	private bool invalidTapeStates = false;
	private bool simulate = false;
	/// <summary>
	/// Count passed to turtle.Play each frame while simulating; the +/- buttons move it along 1,
	/// 10, 100, 1000, 10000.
	/// </summary>
	private int speed = 10000;
	/// <summary>
	/// While true, OnGUI draws only the share dialog instead of the panels.
	/// </summary>
	private bool shareDialog = false;
	private Vector2 tapeScrollPosition = Vector2.zero;
	private bool helpDialog = false;
	private string shareLink = string.Empty;
	
	public Material MaterialX;
	public float Scale = 1f / 32f;
	
	/// <summary>
	/// A drag counts only once a press is seen between the 205-pixel left panel and the 105-pixel
	/// right panel.
	/// </summary>
	private bool wasMouseDown = false;
	private float oldMouseX = -1f, oldMouseY = -1f;
	/// <summary>
	/// Orbit angles in radians, each clamped to plus or minus PI/5 by RotateCamera.
	/// </summary>
	private float rotationY;
	private float rotationX;
	/// <summary>
	/// Distance from the origin at which UpdateCamera places the camera.
	/// </summary>
	private float zoom = 12.0f;
	public GameObject camera;
	public Material VertexColour;
	
	void Start() {
		textureZ = new RenderTexture(4096, 4096, 0, RenderTextureFormat.ARGB32);
		// Point filtering keeps texels sharp when the texture is magnified on the quads.
		textureZ.filterMode = FilterMode.Point;
		turtle = new Turtle(textureZ, VertexColour);
		tapeLength = turtle.TapeSize.ToString();
		tapeStates = turtle.TapeStates.ToString();
		MaterialX.SetTexture(0, textureZ);
		// Calls the OnUnityReady function of the hosting web page.
		Application.ExternalCall("OnUnityReady");
	}
	
	/// <summary>
	/// Passes the text after ?p= to turtle.Load, then refreshes both field strings, which would
	/// otherwise still show the old tape settings.
	/// </summary>
	void Load(string str) {
		turtle.Load(str);
		tapeLength = turtle.TapeSize.ToString();
		tapeStates = turtle.TapeStates.ToString();
	}
	
	void Update() {
		if (simulate) {
			turtle.Play(speed);
		}
		
		if (Input.GetMouseButton(0)) {
			float mouseX = Input.mousePosition.x;
			float mouseY = Input.mousePosition.y;
			
			if (!wasMouseDown) {
				// For example, on a 1024-wide screen x must lie strictly between 205 and 919 to
				// start a drag.
				if (mouseX > 205 && mouseX < Screen.width - 105) {
					oldMouseX = mouseX;
					oldMouseY = mouseY;
					wasMouseDown = true;
				}
			} else if (mouseX != oldMouseX || mouseY != oldMouseY) {
				// Deltas are divided by 200, so a 100-pixel move turns the camera 0.5 radian;
				// horizontal motion drives rotationY and vertical drives rotationX.
				RotateCamera((oldMouseX - mouseX) / 200, (oldMouseY - mouseY) / 200);
			}
			
			// Stored every held frame, so a press that starts on a panel becomes a drag once the
			// pointer moves into the viewport.
			oldMouseX = mouseX;
			oldMouseY = mouseY;
		} else {
			wasMouseDown = false;
		}
	}
	
	/// <summary>
	/// Adds the deltas and clamps each angle to plus or minus PI/5, about 36 degrees, before
	/// repositioning the camera.
	/// </summary>
	void RotateCamera(float y, float x) {
		rotationY += y;
		rotationX += x;
		
		float wideness = 5;
		
		if (rotationY < -Mathf.PI / wideness) {
			rotationY = -Mathf.PI / wideness;
		} else if (rotationY > Mathf.PI / wideness) {
			rotationY = Mathf.PI / wideness;
		}
		
		if (rotationX < -Mathf.PI / wideness) {
			rotationX = -Mathf.PI / wideness;
		} else if (rotationX > Mathf.PI / wideness) {
			rotationX = Mathf.PI / wideness;
		}
		
		UpdateCamera();
	}
	
	/// <summary>
	/// Maps the angles to a point on a sphere of radius zoom: at zero rotation pos is (0,0,-12), so
	/// the camera sits at (0,0,12) looking back at the origin.
	/// </summary>
	void UpdateCamera() {
		float y = -Mathf.Sin(rotationX);
		float planeMult = Mathf.Cos(rotationX);
		float x = Mathf.Sin(rotationY) * planeMult;
		float z = -Mathf.Cos(rotationY) * planeMult;
		
		Vector3 pos = new Vector3(x, y, z) * zoom;
		camera.transform.position = -pos;
		camera.transform.LookAt(Vector3.zero);
	}
	
	/// <summary>
	/// Each quad is the same square, plus or minus 64 units before Scale, so with Scale 1/32 it
	/// spans -2 to 2; only the texture tile and depth change.
	/// </summary>
	void OnRenderObject() {
		MaterialX.SetPass(0);
		GL.PushMatrix();
		Matrix4x4 matrix = Matrix4x4.Scale(new Vector3(Scale, Scale, Scale));
		GL.MultMatrix(matrix);
		GL.Begin(GL.QUADS);
		
		float texUnit = 1f / 16f;
		float t = 0;
		// Starting at -64, 256 steps of 0.5 end at 63.5, making the stack as deep as the quads are
		// wide.
		float z = -(4096f / 2f / 32f);
		
		for (int j = 0; j < 16; j++) {
			float nt = t + texUnit;
			float s = 0;
			
			// Quad (i, j) shows the tile whose u starts at i/16 and whose v starts at j/16.
			for (int i = 0; i < 16; i++) {
				float ns = s + texUnit;
				
				// Corners go top-left, bottom-left, bottom-right, top-right, with v = nt at the
				// top so each tile appears upright.
				GL.TexCoord2(s, nt);
				GL.Vertex3(-(4096f / 2f / 32f), (4096f / 2f / 32f), z);
				GL.TexCoord2(s, t);
				GL.Vertex3(-(4096f / 2f / 32f), -(4096f / 2f / 32f), z);
				GL.TexCoord2(ns, t);
				GL.Vertex3((4096f / 2f / 32f), -(4096f / 2f / 32f), z);
				GL.TexCoord2(ns, nt);
				GL.Vertex3((4096f / 2f / 32f), (4096f / 2f / 32f), z);
				
				s = ns;
				z += 0.5f;
			}
			
			t = nt;
		}
		
		GL.End();
		GL.PopMatrix();
	}
	
	void OnGUI() {
		if (!shareDialog) {	
			GUI.Box(new Rect(Screen.width - 105, 5, 100, Screen.height - 10), "Tape");
			if (GUI.Button(new Rect(Screen.width - 100, 25, 90, 20), "Clear")) {
				turtle.ClearTape();
			}
			if (GUI.Button(new Rect(Screen.width - 100, 50, 90, 20), "Randomize")) {
				turtle.RandomizeTape();
			}
			GUI.Label(new Rect(Screen.width - 100, 75, 90, 20), !invalidTapeLength ? "Tape Length:" : "Tape Length:(!)");
			string tmpTapeLength = GUI.TextField(new Rect(Screen.width - 100, 95, 90, 20), tapeLength);
			// Only reacts when the text changed this frame; the typed string is always kept, but
			// TapeSize changes only for an integer from 1 to 10000, so "0" or "abc" just set the
			// (!) flag.
			if (tmpTapeLength != tapeLength) {
				int num;
				if (int.TryParse(tmpTapeLength, out num)) {
					if (num >= 1 && num <= 10000) {
						turtle.TapeSize = num;
						invalidTapeLength = false;
					} else {
						invalidTapeLength = true;
					}
				} else {
					invalidTapeLength = true;
				}
				tapeLength = tmpTapeLength;
			}
			GUI.Label(new Rect(Screen.width - 100, 120, 90, 20), !invalidTapeStates ? "Tape States:" : "Tape States:(!)");
			string tmpTapeStates = GUI.TextField(new Rect(Screen.width - 100, 140, 90, 20), tapeStates);
			// Same rule as the length field, applied to TapeStates.
			if (tmpTapeStates != tapeStates) {
				int num;
				if (int.TryParse(tmpTapeStates, out num)) {
					if (num >= 1 && num <= 10000) {
						turtle.TapeStates = num;
						invalidTapeStates = false;
					} else {
						invalidTapeStates = true;
					}
				} else {
					invalidTapeStates = true;
				}
				tapeStates = tmpTapeStates;
			}
			// Content height is 20 pixels per cell but never less than the view, so a short tape
			// does not scroll; the vertical bar is always shown.
			tapeScrollPosition = GUI.BeginScrollView(new Rect(Screen.width - 100, 165, 90, Screen.height - 175), tapeScrollPosition, new Rect(0, 0, 72, Mathf.Max(turtle.TapeSize * 20, Screen.height - 175)), false, true);
			float y = 0;
			for (int i = 0; i < turtle.TapeSize; i++) {
				string str;
				// Pads the index to four digits, e.g. 7 becomes 0007.
				if (i < 10) {
					str = "000" + i;
				} else if (i < 100) {
					str = "00" + i;
				} else if (i < 1000) {
					str = "0" + i;
				} else {
					str = "" + i;
				}
				int val = turtle.Tape[i];
				// Values are padded the same way after a colon; any value under 10, negative ones
				// included, gets the 000 prefix.
				if (val < 10) {
					str += ":000" + val;
				} else if (val < 100) {
					str += ":00" + val;
				} else if (val < 1000) {
					str += ":0" + val;
				} else {
					str += ":" + val;
				}
				// A trailing < marks the cell at TapePointer.
				if (turtle.TapePointer == i) {
					str += "<";
				}
				GUI.Label(new Rect(0, y, 72, 20), str);
				y += 20;
			}
			GUI.EndScrollView();
			
			GUI.Box(new Rect(5, 5, 200, 90), "Turtle");
			GUI.Label(new Rect(10, 25, 190, 32), "Position: " + (int)turtle.Position.x + ", " + (int)turtle.Position.y + ", " + (int)turtle.Position.z);
			// Each component is truncated toward zero at two decimals, e.g. 0.7071 shows as 0.7.
			GUI.Label(new Rect(10, 45, 190, 32), "Direction: " + (int)(turtle.Direction.x * 100) / 100f + ", " + (int)(turtle.Direction.y * 100) / 100f + ", " + (int)(turtle.Direction.z * 100) / 100f);
			string colourStr;
			// The three flags select one of eight names, following additive colour mixing.
			if (turtle.Red) {
				if (turtle.Green) {
					if (turtle.Blue) {
						colourStr = "White";
					} else {
						colourStr = "Yellow";
					}
				} else {
					if (turtle.Blue) {
						colourStr = "Magenta";
					} else {
						colourStr = "Red";
					}
				}
			} else {
				if (turtle.Green) {
					if (turtle.Blue) {
						colourStr = "Cyan";
					} else {
						colourStr = "Green";
					}
				} else {
					if (turtle.Blue) {
						colourStr = "Blue";
					} else {
						colourStr = "Black";
					}
				}
			}
			GUI.Label(new Rect(10, 65, 140, 32), "Colour: " + colourStr);
			
			GUI.Box(new Rect(5, 100, 200, 200), "Program");
			GUI.Label(new Rect(5, 120, 195, 32), "Instruction Pointer: " + turtle.InstructionPointer);
			GUI.Label(new Rect(5, 140, 195, 32), "Program Length: " + turtle.Program.Length);
			GUI.Label(new Rect(5, 160, 195, 32), "Repeat Counter: " + turtle.Repeat);
			GUI.Label(new Rect(5, 180, 195, 32), "Program:");
			if (!helpDialog) {
				if (GUI.Button (new Rect (150, 105, 50, 20), "Help")) {
					helpDialog = true;
					shareDialog = false;
				}
			}
			// Edits go straight back into turtle.Program every frame.
			turtle.Program = GUI.TextArea(new Rect(10, 200, 190, 95), turtle.Program);
			
			GUI.Box(new Rect(5, 305, 200, 100), "Simulator");
			if (!simulate) {
				if (GUI.Button(new Rect(10, 330, 90, 20), "Play")) {
					simulate = true;
				}
				if (GUI.Button(new Rect(105, 330, 95, 20), "Single Step")) {
					// Single Step calls Play with 1, the same call Update makes with speed.
					turtle.Play(1);
				}
			} else {
				if (GUI.Button(new Rect(10, 330, 190, 20), "Stop")) {
					simulate = false;
				}
			}
			if (speed > 1) {
				if (GUI.Button(new Rect(10, 355, 20, 20), "-")) {
					// Each press moves one step down the ladder; the button is hidden at 1, as
					// plus is at 10000.
					if (speed == 10000) {
						speed = 1000;
					} else if (speed == 1000) {
						speed = 100;
					} else if (speed == 100) {
						speed = 10;
					} else {
						speed = 1;
					}
				}
			}
			GUI.Label(new Rect(35, 355, 100, 20), "Speed: " + speed + "x");
			if (speed < 10000) {
				if (GUI.Button(new Rect(180, 355, 20, 20), "+")) {
					if (speed == 1) {
						speed = 10;
					} else if (speed == 10) {
						speed = 100;
					} else if (speed == 100) {
						speed = 1000;
					} else {
						speed = 10000;
					}
				}
			}
			if (GUI.Button(new Rect(10, 380, 90, 20), "Reset")) {
				turtle.Reset();
			}
			if (GUI.Button(new Rect(105, 380, 95, 20), "Clear Screen")) {
				turtle.ClearTexture();
			}
			
			GUI.Box(new Rect(5, 410, 200, 50), "Other");
			if (GUI.Button(new Rect(10, 435, 90, 20), "Randomize")) {
				// Integer Random.Range excludes its maximum, giving a size of 1 to 9, 2 to 19
				// states and a program argument of 50 to 1999; the field strings are refreshed
				// afterwards.
				turtle.TapeSize = Random.Range(1, 10);
				turtle.TapeStates = Random.Range(2, 20);
				turtle.RandomProgram(Random.Range(50, 2000));
				turtle.ClearTape();
				tapeLength = turtle.TapeSize.ToString();
				tapeStates = turtle.TapeStates.ToString();
			}
			if (!shareDialog) {
				if (GUI.Button(new Rect(105, 435, 95, 20), "Share")) {
					shareDialog = true;
					helpDialog = false;
					// Sharing stops the simulation and fills the text area with
					// turtle.Serialize().
					simulate = false;
					shareLink = turtle.Serialize();
				}
			}
			
			if (helpDialog) {
				// Drawn after the panels so it appears on top of them.
				GUI.Box(new Rect(Screen.width / 2f - 320 / 2, Screen.height / 2f - 380 / 2, 320, 380), "Programming Help");
				GUI.Label(new Rect(Screen.width / 2f - 155, Screen.height / 2f - 165, 310, 340), "Programming Symbols:\n"
					+ "[	Rotate left 5 degrees\n"
					+ "]	Rotate right 5 degrees\n"
					+ "(	Turn left 5 degrees\n"
					+ ")	Turn right 5 degrees\n"
					+ "u	Turn up 5 degrees\n"
					+ "d	Turn down 5 degrees\n"
					+ "^	Walk forward\n"
					+ "r	Toggle red\n"
					+ "g	Toggle green\n"
					+ "b	Toggle blue\n"
					+ "<	Previous tap position\n"
					+ ">	Next tape position\n"
					+ "-	Decrement tape value\n"
					+ "+	Increment tape value\n"
					+ "=	Increase instruction pointer by the tape value\n"
					+ "*	Repeat the next instruction by the tape value\n"
					+ "?	Skip the next instruction if the tape value is 0\n"
					+ "\nAll other symbols do nothing.");
				if (GUI.Button(new Rect(Screen.width / 2f - 80 / 2, Screen.height / 2f + 165, 80, 20), "Close")) {
					helpDialog = false;
				}
			}
		} else {
			GUI.Box(new Rect(Screen.width / 2f - 340 / 2, Screen.height / 2f - 78, 340, 155), "Share");
			GUI.Label(new Rect(Screen.width / 2f - 165, Screen.height / 2f - 58, 330, 32), "Sharing the link below, or paste a link to load it:");
			shareLink = GUI.TextArea(new Rect(Screen.width / 2f - 165, Screen.height / 2f - 38, 330, 86), shareLink);
			if (GUI.Button(new Rect(Screen.width / 2f - 83, Screen.height / 2f + 53, 80, 20), "Load")) {
				// Looks for ?p= anywhere in the pasted text and loads everything after it; text
				// without it just closes the dialog.
				string query = "?p=";
				int index = shareLink.IndexOf(query);
				if (index >= 0) {
					Load(shareLink.Substring(index + query.Length));
				}
				shareDialog = false;
				shareLink = string.Empty;
			}
			// Closes without loading and discards the text.
			if (GUI.Button(new Rect(Screen.width / 2f + 3, Screen.height / 2f + 53, 80, 20), "Close")) {
				shareDialog = false;
				shareLink = string.Empty;
			}
		}
	}
}
