/*
 * Interprets a string of one-character instructions that steer a cursor through a 256-unit cube
 * and stamp coloured dots into a render texture, with each depth layer laid out as one tile of a
 * 16-by-16 grid. Play walks the program with a wrapping instruction pointer, applies rotations,
 * colour toggles and tape edits, and calls DrawLine for each '^'. A cyclic tape of counters in
 * 0..TapeStates-1 feeds relative jumps, repeat counts and conditional skips. Reset restores the
 * cursor, the tape contents and the texture together, and runs before a program is generated or
 * loaded. Serialize and Load round-trip the program and tape settings as compressed Base64.
 */
using System;
using UnityEngine;

public class Turtle
{
    /// <summary>
    /// Both resources must be assigned before Reset, since Reset clears textureZ. Each quaternion
    /// is a 5 degree step: about z to roll, about y to yaw and about x to pitch, with the negative
    /// angle for the left and up variants.
    /// </summary>
    public Turtle (RenderTexture texZ, Material vertexColour)
    {
        textureZ = texZ;
        VertexColour = vertexColour;

        RotateLeft = Quaternion.AngleAxis (-5, Vector3.forward);
        RotateRight = Quaternion.AngleAxis (5, Vector3.forward);
        TurnLeft = Quaternion.AngleAxis (-5, Vector3.up);
        TurnRight = Quaternion.AngleAxis (5, Vector3.up);
        TurnUp = Quaternion.AngleAxis (-5, Vector3.right);
        TurnDown = Quaternion.AngleAxis (5, Vector3.right);

        Reset ();
    }

    /// <summary>
    /// A state count below 1 becomes 1, and existing cells are reduced modulo the new count so '+'
    /// and '-' keep working; for example, going from 4 to 3 states turns a 3 into 0.
    /// </summary>
    public int TapeStates {
        get {
            return tapeStates;
        }
        set {
            tapeStates = value;
            if (tapeStates < 1) {
                tapeStates = 1;
            }
            for (int i = 0; i < Tape.Length; i++) {
                if (Tape[i] >= tapeStates) {
                    Tape[i] = Tape[i] % tapeStates;
                }
            }
        }
    }

    /// <summary>
    /// Resizing keeps the first min(old, new) cells, zero-fills any added ones and wraps the tape
    /// pointer into range. Example: shrinking from 10 to 4 with the pointer at 7 keeps cells 0..3
    /// and moves the pointer to 3.
    /// </summary>
    public int TapeSize {
        get {
            return tapeSize;
        }
        set {
            tapeSize = value;
            if (tapeSize < 1) {
                tapeSize = 1;
            }
            int[] newTape = new int[tapeSize];
            int len = Mathf.Min (newTape.Length, Tape.Length);
            for (int i = 0; i < len; i++) {
                newTape [i] = Tape [i];
            }
            for (int i = Tape.Length; i < newTape.Length; i++) {
                newTape [i] = 0;
            }
            Tape = newTape;
            if (TapePointer >= tapeSize) {
                TapePointer = TapePointer % tapeSize;
            }
        }
    }

    /// <summary>
    /// Writes the program as a length-prefixed string, then the size and state count as 16-bit
    /// values, compresses the bytes with CLZF2 and appends their Base64 text to a fixed link
    /// prefix. Load reads the same three fields in the same order.
    /// </summary>
    public string Serialize ()
    {
        System.IO.MemoryStream mem = new System.IO.MemoryStream ();
        System.IO.BinaryWriter bw = new System.IO.BinaryWriter (mem);

        bw.Write (Program);
        // The casts keep only the low 16 bits; Load clamps what it reads to 1..10000.
        bw.Write ((ushort)TapeSize);
        bw.Write ((ushort)TapeStates);
        bw.Flush ();

        byte[] arr = mem.ToArray ();
        Debug.Log ("Uncompressed: " + arr.Length);
        arr = CLZF2.Compress (arr);
        Debug.Log ("Compressed: " + arr.Length);

        string url = "http://www.tackyturtle.example/software/tackyturtle3d/?p=";
        url += Convert.ToBase64String (arr);
        return url;
    }

    /// <summary>
    /// Expects just the Base64 text, not the whole link. Reset runs first, so position,
    /// orientation, colours and pointers start at their initial values whatever is loaded.
    /// </summary>
    public void Load (string str)
    {
        Reset ();
        try {
            byte[] arr = Convert.FromBase64String (str);
            arr = CLZF2.Decompress (arr);

            System.IO.MemoryStream mem = new System.IO.MemoryStream (arr);
            System.IO.BinaryReader br = new System.IO.BinaryReader (mem);
            Program = br.ReadString ();

            // Program is set before the tape settings, and TapeSize resizes the tape that Reset
            // has just zeroed, so every cell starts at 0.
            TapeSize = Mathf.Max(Mathf.Min (br.ReadUInt16 (), 10000),1);
            TapeStates = Mathf.Max(Mathf.Min (br.ReadUInt16 (), 10000),1);
        } catch {
            Program = string.Empty;
            TapeSize = 10;
            TapeStates = 4;
        }
    }

    /// <summary>
    /// Zeroes the tape without changing its size or state count, puts the cursor at the cube centre
    /// facing +z with all colour channels on, and clears the texture. Repeat of 1 means the first
    /// instruction runs once.
    /// </summary>
    public void Reset ()
    {
        ClearTape ();

        NextRepeat = 1;
        Repeat = 1;

        InstructionPointer = 0;
        TapePointer = 0;

        Red = true;
        Green = true;
        Blue = true;

        Orientation = Quaternion.identity;
        Direction = Orientation * Vector3.forward;
        Position = new Vector3(128, 128, 128);

        NextInstructionPointer = 1;

        ClearTexture ();
    }

    /// <summary>
    /// Target of all drawing; it is bound only while Play or ClearTexture runs.
    /// </summary>
    RenderTexture textureZ;
    Material VertexColour;

    int tapeStates = 4;

    public int InstructionPointer = 0;
    /// <summary>
    /// Where execution goes once the current instruction's repeats finish; '=' and '?' add to it.
    /// </summary>
    public int NextInstructionPointer = 1;
    public int TapePointer = 0;

    /// <summary>
    /// Cells stay in 0..TapeStates-1 while edits go through '+', '-', RandomizeTape or the
    /// TapeStates setter.
    /// </summary>
    public int[] Tape = new int[10];
    int tapeSize = 10;

    public string Program = string.Empty;

    public bool Red = true;
    public bool Green = true;
    public bool Blue = true;

    /// <summary>
    /// Cached unit step Orientation * forward; Play refreshes it only before a '^' that follows
    /// rotations, and when it ends.
    /// </summary>
    public Vector3 Direction;
    public Vector3 Position;
    public Quaternion Orientation;

    public Quaternion RotateLeft;
    public Quaternion RotateRight;
    public Quaternion TurnLeft;
    public Quaternion TurnRight;
    public Quaternion TurnUp;
    public Quaternion TurnDown;

    /// <summary>
    /// Repeat counts down the executions left for the current instruction; NextRepeat, raised by
    /// '*', becomes the count for the following one.
    /// </summary>
    public int NextRepeat = 1;
    public int Repeat = 1;

    public void RandomProgram(int length)
    {
        Reset ();

        if (length < 1)
            length = 1;

        Program = string.Empty;

        while (length > 0) {
            // Range with integer bounds excludes the maximum, so each of the 15 cases has chance
            // 1/15, and case 7 splits its share evenly among r, g and b.
            int which = UnityEngine.Random.Range (0, 15);
            switch (which) {
            case 0:
                Program += '[';
                break;
            case 1:
                Program += ']';
                break;
            case 2:
                Program += '(';
                break;
            case 3:
                Program += ')';
                break;
            case 4:
                Program += 'u';
                break;
            case 5:
                Program += 'd';
                break;
            case 6:
                Program += '^';
                break;
            case 7:
                int v = UnityEngine.Random.Range (0, 3);
                switch (v) {
                case 0:
                    Program += 'r';
                    break;
                case 1:
                    Program += 'g';
                    break;
                case 2:
                    Program += 'b';
                    break;
                }
                break;
            case 8:
                Program += '<';
                break;
            case 9:
                Program += '>';
                break;
            case 10:
                Program += '-';
                break;
            case 11:
                Program += '+';
                break;
            case 12:
                Program += '=';
                break;
            case 13:
                Program += '*';
                break;
            case 14:
                Program += '?';
                break;
            }
            length--;
        }
    }


    //[ ] - roll left and right
    //( ) - turn left and right
    //u - turn up
    //d - turn down
    //^ - draw 
    //r, g, b - switching rgb channels on and off
    //< > - tape left and right
    //+ - 1
    //- - -1 wraparound 
    //= - jump by the value of tape (jump is relative)
    //* - adds repeats
    //? - skip next instruction if zero 
    public void Play (int count)
    {
        int len = Program.Length;
        // An empty program draws nothing and leaves all state untouched.
        if (len == 0)
            return;

        // All dots from this call go into one GL.LINES batch on textureZ. The 4096-pixel space
        // holds 16 tiles of 256 in each direction.
        RenderTexture.active = textureZ;
        GL.PushMatrix ();

        VertexColour.SetPass (0);

        GL.LoadPixelMatrix (0, 4096, 0, 4096); // 2D with pixels
        GL.Begin (GL.LINES);

        // Rotations only update Orientation. Direction is recomputed on the next '^' or at the end
        // of the call, so a run of turns costs one multiply.
        bool rotated = false;

        // Wraps a pointer left past the end, for example by a shorter program set since the last
        // call.
        if (InstructionPointer >= len)
            InstructionPointer = InstructionPointer % len;

        // count is the number of executions, not of distinct instructions; a repeated instruction
        // uses one per repetition.
        while (count > 0) {
            char c = Program [InstructionPointer];
            switch (c) {
            case '[':
                Orientation *= RotateLeft;
                // Renormalizing after every turn keeps repeated multiplications from drifting off
                // unit length, which would scale Direction.
                Normalize (ref Orientation);
                rotated = true;
                break;
            case ']':
                Orientation *= RotateRight;
                Normalize (ref Orientation);
                rotated = true;
                break;
            case '(':
                Orientation *= TurnLeft;
                Normalize (ref Orientation);
                rotated = true;
                break;
            case ')':
                Orientation *= TurnRight;
                Normalize (ref Orientation);
                rotated = true;
                break;
            case 'u':
                Orientation *= TurnUp;
                Normalize (ref Orientation);
                rotated = true;
                break;
            case 'd':
                Orientation *= TurnDown;
                Normalize (ref Orientation);
                rotated = true;
                break;
            case '^':
                if (rotated) {
                    Direction = Orientation * Vector3.forward;
                    rotated = false;
                }

                DrawLine();
                break;
            case 'r':
                Red = !Red;
                break;
            case 'g':
                Green = !Green;
                break;
            case 'b':
                Blue = !Blue;
                break;
            case '<':
                TapePointer--;
                if (TapePointer < 0) {
                    TapePointer = Tape.Length - 1;
                }
                break;
            case '>':
                TapePointer++;
                if (TapePointer >= Tape.Length) {
                    TapePointer = 0;
                }
                break;
            case '-':
                Tape[TapePointer]--;
                if (Tape[TapePointer] < 0) {
                    // Decrementing 0 wraps to the top state, e.g. to 3 with 4 states.
                    Tape[TapePointer] = TapeStates - 1;
                }
                break;
            case '+':
                Tape [TapePointer]++;
                if (Tape[TapePointer] == TapeStates) {
                    Tape[TapePointer] = 0;
                }
                break;
            case '=':
                // Relative jump: with the cell at 2, the next instruction is the current index
                // plus 3, skipping two. Because it adds to NextInstructionPointer, a repeated '='
                // adds once per repetition.
                NextInstructionPointer += Tape[TapePointer];
                break;
            case '*':
                // With the cell at 2, the following instruction runs 3 times; like '=', each
                // repetition of '*' adds again.
                NextRepeat += Tape[TapePointer];
                break;
            case '?':
                if (Tape [TapePointer] == 0) {
                    NextInstructionPointer++;
                }
                break;
            }

            Repeat--;

            // Only when the repeats run out does the pointer advance, wrap modulo the program
            // length and take the accumulated repeat count, which then resets to 1.
            if (Repeat == 0) {
                //now move onto next instruction pointer
                InstructionPointer = NextInstructionPointer;

                //Program.Length > 0 is always true
                //so the program wraps around
                if (InstructionPointer >= len)
                    InstructionPointer = InstructionPointer % len;

                NextInstructionPointer = InstructionPointer + 1;

                Repeat = NextRepeat;
                NextRepeat = 1;
            }
            count--;
        }

        // Keeps Direction in step with Orientation for the next call.
        if (rotated) {
            Direction = Orientation * Vector3.forward;
        }

        GL.End ();
        GL.PopMatrix ();
        RenderTexture.active = null;
    }

    public void ClearTexture()
    {
        RenderTexture.active = textureZ;
        // Clears colour only, to transparent black, so undrawn pixels have zero alpha while black
        // dots keep full alpha.
        GL.Clear(false, true, new Color (0, 0, 0, 0));
        RenderTexture.active = null;
    }

    public void RandomizeTape ()
    {
        for (int i = 0; i < Tape.Length; i++) {
            // The upper bound is excluded, so each cell gets a value in 0..TapeStates-1.
            Tape [i] = UnityEngine.Random.Range (0, TapeStates);
        }
    }

    public void ClearTape()
    {
        for (int i = 0; i < Tape.Length; i++) {
            Tape [i] = 0;
        }
    }


    /// <summary>
    /// Picks the colour from the three channel flags, stamps a dot at the truncated position, then
    /// steps one unit along Direction.
    /// </summary>
    void DrawLine()
    {
        Color col;
        if (Red) {
            if (Green) {
                if (Blue) {
                    col = Color.white;
                } else {
                    col = Color.yellow;
                }
            } else {
                if (Blue) {
                    col = Color.magenta;
                } else {
                    col = Color.red;
                }
            }
        } else {
            if (Green) {
                if (Blue) {
                    col = Color.cyan;
                } else {
                    col = Color.green;
                }
            } else {
                if (Blue) {
                    col = Color.blue;
                } else {
                    col = Color.black;
                }
            }
        }

        DrawLine ((int)Position.x, (int)Position.y, (int)Position.z, col);

        Position += Direction;


        // Each axis wraps into [0,256) with a single add or subtract, which is enough because
        // Direction has unit length; e.g. x at 255.6 plus 0.8 becomes 0.4.
        if (Position.x >= 256) {
            Position.x -= 256;
        } else if (Position.x < 0) {
            Position.x += 256;
        }

        if (Position.y >= 256) {
            Position.y -= 256;
        } else if (Position.y < 0) {
            Position.y += 256;
        }

        if (Position.z >= 256) {
            Position.z -= 256;
        } else if (Position.z < 0) {
            Position.z += 256;
        }

    }

    void DrawLine (int x, int y, int z, Color col)
    {
        // Layer z goes to tile column z%16 and row z/16; for z = 37 that is column 5, row 2, so fx
        // = x + 1280 and fy = y + 512. The half-unit segment marks that single pixel.
        int fx = x + (z%16) * 256;
        int fy = y + (z/16) * 256;

        GL.Color(col);
        GL.Vertex3 (fx, fy, 0);
        GL.Vertex3 (fx, fy + 0.5f, 0);
    }

    void Normalize (ref Quaternion q)
    {
        float l = Mathf.Sqrt (q.w*q.w + q.x*q.x + q.y*q.y + q.z*q.z);
        // A zero-length quaternion is left as is, avoiding a division by zero.
        if (l == 0)
            return;
        q.w /= l;
        q.x /= l;
        q.y /= l;
        q.z /= l;
    }
}
