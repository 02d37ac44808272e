/*
 * Stand-in for the CLZF2 compression class that Turtle.Serialize and Turtle.Load call: LZF with no
 * header. A control byte below 32 is followed by that many plus one literal bytes; any other starts
 * a back reference, its top three bits the length less two (7: the next byte adds to it), its low
 * five bits the high part of the distance back less one, whose low byte comes last.
 */
using System.Collections.Generic;

public static class CLZF2 {
	const int MaxDistance = 8192;
	const int MaxLength = 264;

	public static byte[] Compress(byte[] input) {
		List<byte> output = new List<byte>();
		// Where each hash of three bytes last started, plus one.
		int[] table = new int[1 << 14];
		int run = 0;
		int i = 0;
		while (i < input.Length) {
			if (i + 2 < input.Length) {
				int h = (int)((uint)(input[i] << 16 | input[i + 1] << 8 | input[i + 2]) * 2654435761u >> 18);
				int r = table[h] - 1;
				table[h] = i + 1;
				if (r >= 0 && i - r <= MaxDistance && input[r] == input[i] && input[r + 1] == input[i + 1] && input[r + 2] == input[i + 2]) {
					int len = 3;
					int max = System.Math.Min(MaxLength, input.Length - i);
					while (len < max && input[r + len] == input[i + len]) {
						len++;
					}
					int distance = i - r - 1;
					if (len - 2 < 7) {
						output.Add((byte)((len - 2) << 5 | distance >> 8));
					} else {
						output.Add((byte)(7 << 5 | distance >> 8));
						output.Add((byte)(len - 2 - 7));
					}
					output.Add((byte)distance);
					i += len;
					run = 0;
					continue;
				}
			}
			if (run == 0) {
				output.Add(0);
			}
			output.Add(input[i++]);
			run++;
			output[output.Count - run - 1] = (byte)(run - 1);
			if (run == 32) {
				run = 0;
			}
		}
		return output.ToArray();
	}

	// A stream cut short, or a reference before its start, throws.
	public static byte[] Decompress(byte[] input) {
		List<byte> output = new List<byte>();
		int i = 0;
		while (i < input.Length) {
			int control = input[i++];
			if (control < 32) {
				for (int n = 0; n <= control; n++) {
					output.Add(input[i++]);
				}
			} else {
				int len = control >> 5;
				if (len == 7) {
					len += input[i++];
				}
				int r = output.Count - ((control & 31) << 8) - input[i++] - 1;
				for (int n = 0; n < len + 2; n++) {
					output.Add(output[r + n]);
				}
			}
		}
		return output.ToArray();
	}
}
