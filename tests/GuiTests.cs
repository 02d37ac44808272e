/*
 * Each test drives a Host through Run with the command lines a user would type, then checks the
 * lines the GUI stub recorded in the repaint pass, the camera line Run appends, or the texture's
 * pixels. Widgets are found by kind and rect, so the rect constants below must match what
 * TurtleRenderer draws, and each command's point must fall inside the rect it aims at. GUI, GL and
 * RenderTexture.active hold static state that every Host shares, so tests run side by side would
 * mix their input and drawing.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// The GUI jobs, through TurtleRenderer as the example's host runs it on a 1024x768 screen.
public class GuiTests {
	/// <summary>
	/// xUnit builds a new GuiTests for each test, so each test gets a Host whose constructor has
	/// already sent Start; with a null link, OnUnityReady loads nothing.
	/// </summary>
	Host host = new Host(null);

	// The text of the first widget drawn at that kind and rect.
	static string Widget(string screen, string start) {
		foreach (string line in screen.Split('\n')) {
			if (line.StartsWith(start + " ")) {
				return line.Substring(start.Length + 1);
			}
		}
		return null;
	}

	/// <summary>
	/// Commands aim inside these rects in y-down screen units: "type 20 210" lands in Program (x 10
	/// to 200, y 200 to 295), "930 100" in TapeLength (y 95 to 115), "930 145" in TapeStates (y 140
	/// to 160) and "350 350" in ShareText.
	/// </summary>
	const string Program = "TextArea (10, 200, 190, 95)";
	const string TapeLength = "TextField (924, 95, 90, 20)";
	const string TapeStates = "TextField (924, 140, 90, 20)";
	const string ShareText = "TextArea (347, 346, 330, 86)";

	[Fact]
	public void StartMakesThePointFilteredTextureAndShowsTheTurtle() {
		RenderTexture texture = host.renderer.textureZ;
		Assert.Equal(4096, texture.width);
		Assert.Equal(4096, texture.height);
		Assert.Equal(FilterMode.Point, texture.filterMode);
		Assert.Same(texture, host.renderer.MaterialX.textures[0]);
		string screen = host.Run("wait 1");
		Assert.Contains("Position: 128, 128, 128", screen);
		Assert.Contains("Direction: 0, 0, 1", screen);
		Assert.Contains("Colour: White", screen);
		Assert.Equal("10", Widget(screen, TapeLength));
		Assert.Equal("4", Widget(screen, TapeStates));
	}

	[Fact]
	public void ASharedLinkLoadsWhenThePageIsReady() {
		// The program, the tape length and the tape states are each set by one frame of typed text
		// before Share is opened.
		host.Run("type 20 210 ^^");
		host.Run("type 930 100 7");
		host.Run("type 930 145 3");
		string link = Widget(host.Run("click 110 440"), ShareText);
		// The second Host's page bridge answers OnUnityReady by sending Load with the text after
		// "?p=", so one frame is enough for the fields to show the shared values.
		string screen = new Host(link).Run("wait 1");
		Assert.Equal("^^", Widget(screen, Program));
		Assert.Equal("7", Widget(screen, TapeLength));
		Assert.Equal("3", Widget(screen, TapeStates));
	}

	[Fact]
	public void EditingTheProgramUpdatesItsLength() {
		Assert.Contains("Program Length: 3", host.Run("type 20 210 abc"));
	}

	[Fact]
	public void SingleStepShowsTheTurtleAndTape() {
		host.Run("type 20 210 >+^");
		// Each click runs exactly one instruction: after two, '>' has moved the tape pointer to
		// cell 1 and '+' has raised it to 1, shown as index:value with the pointer mark.
		host.Run("click 110 335");
		string screen = host.Run("click 110 335");
		Assert.Contains("Instruction Pointer: 2", screen);
		Assert.Contains("0001:0001<", screen);
		// The third step runs '^', moving z from 128 to 129, and the pointer wraps back to 0 at
		// the end of the program.
		screen = host.Run("click 110 335");
		Assert.Contains("Position: 128, 128, 129", screen);
		Assert.Contains("Instruction Pointer: 0", screen);
	}

	[Fact]
	public void PlayRunsEachFrameUntilStop() {
		host.Run("type 20 210 ^");
		// A click is one frame with the button down and one with it up; 10000 steps wrap to +16.
		string screen = host.Run("click 20 335");
		Assert.Contains("Button (10, 330, 190, 20) Stop", screen);
		// The press frame's Update runs before OnGUI turns play on, so only the release frame
		// steps: 128 + 16 = 144.
		Assert.Contains("Position: 128, 128, 144", screen);
		Assert.Contains("Position: 128, 128, 160", host.Run("wait 1"));
		screen = host.Run("click 20 335");
		// Stop takes effect in the press frame's OnGUI, after its Update has already stepped once
		// more: 160 + 16 = 176.
		Assert.Contains("Position: 128, 128, 176", screen);
		Assert.Contains("Button (10, 330, 90, 20) Play", screen);
		Assert.Contains("Position: 128, 128, 176", host.Run("wait 2"));
		// Each '=' here jumps about 10^8 ahead, and the pointer still wraps and runs on.
		host.Run("type 930 145 10000");
		host.Run("type 20 210 -*=");
		host.Run("click 20 335");
		// After thirty frames of jumps near the top of the range, the program is still playing.
		Assert.Contains("Button (10, 330, 190, 20) Stop", host.Run("wait 30"));
	}

	[Fact]
	public void SpeedStepsByTensBetweenOneAndTenThousand() {
		// Speed starts at 10000x, the top, so no + button is drawn.
		Assert.DoesNotContain(") +", host.Run("wait 1"));
		// The - button divides by ten: 10000 to 1000, then three more clicks give 100, 10 and 1,
		// where the - button is no longer drawn.
		Assert.Contains("Speed: 1000x", host.Run("click 15 360"));
		host.Run("click 15 360");
		host.Run("click 15 360");
		string screen = host.Run("click 15 360");
		Assert.Contains("Speed: 1x", screen);
		Assert.DoesNotContain(") -", screen);
		Assert.Contains("Speed: 10x", host.Run("click 185 360"));
	}

	[Fact]
	public void ResetPutsTheTurtleBackAndKeepsTheProgram() {
		host.Run("type 20 210 >+r(^");
		for (int i = 0; i < 5; i++) {
			// Five clicks step through all five symbols, so the tape, colour, direction and
			// position have all changed before Reset at 20 385.
			host.Run("click 110 335");
		}
		string screen = host.Run("click 20 385");
		Assert.Contains("Position: 128, 128, 128", screen);
		Assert.Contains("Direction: 0, 0, 1", screen);
		Assert.Contains("Colour: White", screen);
		Assert.Contains("Instruction Pointer: 0", screen);
		Assert.Contains("0000:0000<", screen);
		Assert.Contains("0001:0000", screen);
		Assert.Equal(">+r(^", Widget(screen, Program));
		Assert.DoesNotContain(0xffffffffu, host.renderer.textureZ.pixels);
	}

	[Fact]
	public void ClearScreenClearsOnlyTheTexture() {
		host.Run("type 20 210 ^");
		// One '^' stamps a white dot into the texture.
		host.Run("click 110 335");
		Assert.Contains(0xffffffffu, host.renderer.textureZ.pixels);
		// Clear Screen wipes the dots but leaves the turtle at z 129.
		Assert.Contains("Position: 128, 128, 129", host.Run("click 110 385"));
		Assert.DoesNotContain(0xffffffffu, host.renderer.textureZ.pixels);
	}

	[Fact]
	public void TapeButtonsRandomizeAndClearEveryCell() {
		string screen = host.Run("click 930 55");
		// With the default 4 states every randomized cell is 0 to 3, and at least one is nonzero;
		// the click at 930 30 then sets every cell back to 0.
		Assert.Matches(@"\d{4}:000[1-3]", screen);
		Assert.DoesNotMatch(@"\d{4}:(000[4-9]|00[1-9])", screen);
		Assert.DoesNotMatch(@"\d{4}:000[1-9]", host.Run("click 930 30"));
	}

	[Fact]
	public void TapeFieldsTakeOneToTenThousandAndMarkAnythingElse() {
		// A length of 3 shows cells 0000 to 0002 only.
		string screen = host.Run("type 930 100 3");
		Assert.Contains("0002:0000", screen);
		Assert.DoesNotContain("0003:0000", screen);
		Assert.Contains("Tape Length:(!)", host.Run("type 930 100 0"));
		// Rejected text marks the label with "(!)" and leaves the tape at its last valid length of
		// 3.
		screen = host.Run("type 930 100 abc");
		Assert.Contains("Tape Length:(!)", screen);
		Assert.Contains("0002:0000", screen);
		Assert.DoesNotContain("0003:0000", screen);

		host.Run("type 930 145 2");
		Assert.Contains("Tape States:(!)", host.Run("type 930 145 10001"));
		host.Run("type 20 210 -");
		// States stay at 2 after 10001 is rejected, so '-' on cell 0 wraps to 2 - 1 = 1.
		Assert.Contains("0000:0001<", host.Run("click 110 335"));
	}

	[Fact]
	public void HelpOpensAndCloses() {
		// The Help button at 160 110 opens the symbol list and is hidden while it shows; the click
		// at 480 555 closes it.
		string screen = host.Run("click 160 110");
		Assert.Contains("Programming Symbols:", screen);
		Assert.DoesNotContain(") Help", screen);
		screen = host.Run("click 480 555");
		Assert.DoesNotContain("Programming Symbols:", screen);
		Assert.Contains(") Help", screen);
	}

	[Fact]
	public void RandomizeMakesAProgramAndTapeSettingsInRange() {
		host.Run("click 930 55");
		// The tape is randomized first so that the check that every cell is 0 afterwards means
		// something.
		string screen = host.Run("click 20 440");
		Assert.InRange(Widget(screen, Program).Length, 50, 1999);
		Assert.Contains("Program Length: " + Widget(screen, Program).Length, screen);
		Assert.InRange(int.Parse(Widget(screen, TapeLength)), 1, 9);
		Assert.InRange(int.Parse(Widget(screen, TapeStates)), 2, 19);
		Assert.DoesNotMatch(@"\d{4}:000[1-9]", screen);
		Assert.Contains("Instruction Pointer: 0", screen);
	}

	[Fact]
	public void ShareStopsAndShowsTheCompressedLink() {
		host.Run("type 20 210 ^");
		host.Run("click 20 335");
		string link = Widget(host.Run("click 110 440"), ShareText);
		// The link's payload is base64 of CLZF2-compressed BinaryWriter output: the program as a
		// length-prefixed string, then the tape length and states as UInt16.
		byte[] data = CLZF2.Decompress(Convert.FromBase64String(link.Substring(link.IndexOf("?p=") + 3)));
		BinaryReader reader = new BinaryReader(new MemoryStream(data));
		Assert.Equal("^", reader.ReadString());
		Assert.Equal(10, reader.ReadUInt16());
		Assert.Equal(4, reader.ReadUInt16());
		// Sharing stopped play, so after the dialog closes at 520 440 the narrow Play button is
		// back.
		Assert.Contains("Button (10, 330, 90, 20) Play", host.Run("click 520 440"));
	}

	[Fact]
	public void LoadTakesAPastedLinkAndGivesDefaultsForABrokenOne() {
		// Twenty times "ab" compresses to a long back reference.
		string program = string.Concat(System.Linq.Enumerable.Repeat("ab", 20));
		host.Run("type 20 210 " + program);
		host.Run("type 930 100 7");
		string link = Widget(host.Run("click 110 440"), ShareText);
		host.Run("click 520 440");
		host.Run("type 20 210 zz");
		host.Run("click 110 440");
		// The Share dialog is reopened after the program is changed to "zz", the saved link is
		// typed into its text area, and Load at 435 440 restores the first program and a length of
		// 7.
		host.Run("type 350 350 " + link);
		string screen = host.Run("click 435 440");
		Assert.Equal(program, Widget(screen, Program));
		Assert.Equal("7", Widget(screen, TapeLength));

		host.Run("click 110 440");
		host.Run("type 350 350 no link");
		// Text with no "?p=" leaves everything as it was.
		Assert.Equal(program, Widget(host.Run("click 435 440"), Program));

		host.Run("click 110 440");
		host.Run("type 350 350 x?p=!!");
		screen = host.Run("click 435 440");
		// "!!" is not valid base64, so Load falls back to an empty program, a length of 10 and 4
		// states.
		Assert.Equal("", Widget(screen, Program));
		Assert.Equal("10", Widget(screen, TapeLength));
		Assert.Equal("4", Widget(screen, TapeStates));
	}

	[Fact]
	public void DragOrbitsTheCameraWithClampedAngles() {
		host.Run("drag 100 300 500 300");
		// After the first drag the camera is still at the origin.
		Assert.Equal(new Vector3(0, 0, 0), host.renderer.camera.transform.position);
		host.Run("drag 500 300 900 300");
		Transform camera = host.renderer.camera.transform;
		float side = 12 * Mathf.Sin(Mathf.PI / 5);
		// After the second drag the camera sits 12 units from the origin in the y = 0 plane, 36
		// degrees (PI / 5) round from +z, and faces the origin, so forward.x is -sin(36°).
		Assert.Equal(side, camera.position.x, 4);
		Assert.Equal(0, camera.position.y, 4);
		Assert.Equal(12 * Mathf.Cos(Mathf.PI / 5), camera.position.z, 4);
		Assert.Equal(-side / 12, camera.forward.x, 4);
	}

	[Fact]
	public void TheLayerViewIsACubeOfQuadsAndLeavesTheTextureAsDrawn() {
		host.Run("type 20 210 ^");
		host.Run("click 110 335");
		uint[] drawn = (uint[])host.renderer.textureZ.pixels.Clone();
		host.Run("wait 1");
		// The stub's quads never write pixels, so this shows that a frame with nothing to step
		// leaves the texture as it was.
		Assert.Equal(drawn, host.renderer.textureZ.pixels);
		// 256 layers of 128 by 128 units, stacked as deep as they are wide around the origin.
		Assert.Equal(256 * 4, GL.quadVertices.Count);
		Assert.Equal(new Vector3(-64, 64, -64), GL.quadVertices[0]);
		Assert.Equal(new Vector3(64, 64, 63.5f), GL.quadVertices[256 * 4 - 1]);
	}
}
