/*
 * These tests build a Turtle straight on their own 4096 by 4096 texture, run a given number of
 * instructions with Play, and read its position, direction, tape and instruction pointer, or the
 * pixels that GL.LINES stamped. The assembly attribute turns off parallel runs because the stub
 * engine keeps static state, such as the active render texture and the GL mode, that every test
 * shares.
 */
using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The interpreter, Turtle.Play and the state it keeps, as the stand-in engine runs it.
public class TurtleTests {
	RenderTexture texture = new RenderTexture(4096, 4096, 0, RenderTextureFormat.ARGB32);

	Turtle Make(string program) {
		Turtle turtle = new Turtle(texture, new Material());
		turtle.Program = program;
		return turtle;
	}

	/// <summary>
	/// Row-major with row 0 at the bottom, as the stub's RenderTexture stores it.
	/// </summary>
	uint Pixel(int x, int y) {
		return texture.pixels[y * 4096 + x];
	}

	/// <summary>
	/// Each letter present leaves its channel at zero in the 0xAARRGGBB value, for example "gb^"
	/// keeps only red: 0xffff0000.
	/// </summary>
	[Theory]
	[InlineData("^", 0xffffffffu)]
	[InlineData("b^", 0xffffff00u)]
	[InlineData("g^", 0xffff00ffu)]
	[InlineData("gb^", 0xffff0000u)]
	[InlineData("r^", 0xff00ffffu)]
	[InlineData("rb^", 0xff00ff00u)]
	[InlineData("rg^", 0xff0000ffu)]
	[InlineData("rgb^", 0xff000000u)]
	public void ADotTakesTheColourOfTheChannelsOn(string program, uint argb) {
		Make(program).Play(program.Length);
		// Layer 128 is the tile in column 0, row 8.
		Assert.Equal(argb, Pixel(128, 128 + 8 * 256));
	}

	[Fact]
	public void StepsStampEachLayerInItsTileAndWrapAroundTheCube() {
		Turtle turtle = Make("^");
		// The dot goes on the cell the turtle leaves, so 128 steps from z 128 stamp layers 128 to
		// 255 (layer 130 is column 2, row 8; layer 255 is column 15, row 15) and end at 256,
		// wrapped to 0.
		turtle.Play(128);
		Assert.Equal(0xffffffffu, Pixel(128 + 2 * 256, 128 + 8 * 256));
		Assert.Equal(0xffffffffu, Pixel(128 + 15 * 256, 128 + 15 * 256));
		Assert.Equal(0u, Pixel(128, 128));
		Assert.Equal(new Vector3(128, 128, 0), turtle.Position);
		turtle.Play(1);
		Assert.Equal(0xffffffffu, Pixel(128, 128));
	}

	// Each symbol 18 times makes 90 degrees; a roll shows in the turn after it.
	[Theory]
	[InlineData("(", -1, 0, 0)]
	[InlineData(")", 1, 0, 0)]
	[InlineData("u", 0, 1, 0)]
	[InlineData("d", 0, -1, 0)]
	[InlineData("[)", 0, -1, 0)]
	[InlineData("])", 0, 1, 0)]
	public void TurnsAndRollsStepFiveDegrees(string symbols, float x, float y, float z) {
		string program = string.Empty;
		foreach (char c in symbols) {
			program += new string(c, 18);
		}
		Turtle turtle = Make(program + "^");
		turtle.Play(program.Length + 1);
		Assert.Equal(x, turtle.Direction.x, 4);
		Assert.Equal(y, turtle.Direction.y, 4);
		Assert.Equal(z, turtle.Direction.z, 4);
		// One '^' after the turns moves one unit along the new direction from 128.
		Assert.Equal(128 + x, turtle.Position.x, 4);
		Assert.Equal(128 + y, turtle.Position.y, 4);
		Assert.Equal(128 + z, turtle.Position.z, 4);
	}

	[Fact]
	public void TapePointerAndCellsWrap() {
		// The default tape has 10 cells and 4 states: '<' from 0 goes to 9, '-' turns 0 into 3,
		// '+' turns 3 into 0 and '>' from 9 goes to 0.
		Turtle turtle = Make("<-+>");
		turtle.Play(1);
		Assert.Equal(9, turtle.TapePointer);
		turtle.Play(1);
		Assert.Equal(3, turtle.Tape[9]);
		turtle.Play(1);
		Assert.Equal(0, turtle.Tape[9]);
		turtle.Play(1);
		Assert.Equal(0, turtle.TapePointer);
	}

	[Fact]
	public void JumpRepeatAndSkipReadTheCell() {
		Turtle turtle = Make("=x*^?x");
		turtle.Tape[0] = 1;
		// With cell 0 at 1, '=' moves from 0 to 2, past the 'x', and '*' sets Repeat to 2, so the
		// next two steps both run '^', from z 128 to 130.
		turtle.Play(1);
		Assert.Equal(2, turtle.InstructionPointer);
		turtle.Play(1);
		Assert.Equal(3, turtle.InstructionPointer);
		Assert.Equal(2, turtle.Repeat);
		turtle.Play(2);
		Assert.Equal(130, turtle.Position.z);
		Assert.Equal(4, turtle.InstructionPointer);
		// '?' with a nonzero cell moves on to the 'x', and the step after that wraps to 0; with
		// cell 0 at zero it skips the 'x' and lands on 2.
		turtle.Play(1);
		Assert.Equal(5, turtle.InstructionPointer);
		turtle.Play(1);
		Assert.Equal(0, turtle.InstructionPointer);

		turtle = Make("?x^");
		turtle.Play(1);
		Assert.Equal(2, turtle.InstructionPointer);
	}

	[Fact]
	public void TapeSettersKeepCellsAndThePointerInRange() {
		Turtle turtle = Make("");
		turtle.Tape[3] = 3;
		turtle.TapePointer = 7;
		// Shrinking keeps the leading cells and moves the pointer from 7 to the last cell, 3;
		// growing pads with zeros.
		turtle.TapeSize = 4;
		Assert.Equal(new int[] { 0, 0, 0, 3 }, turtle.Tape);
		Assert.Equal(3, turtle.TapePointer);
		turtle.TapeSize = 6;
		Assert.Equal(new int[] { 0, 0, 0, 3, 0, 0 }, turtle.Tape);
		// A cell at 3 is out of range for 3 states and becomes 0; 0 states is stored as 1.
		turtle.TapeStates = 3;
		Assert.Equal(0, turtle.Tape[3]);
		turtle.TapeStates = 0;
		Assert.Equal(1, turtle.TapeStates);
	}
}
