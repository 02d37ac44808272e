/*
 * Stand-in for the engine's (Unity's) render textures, materials and GL, with only the members that
 * src/ calls. It is no renderer: a RenderTexture is a plain array of pixels that GL.Clear fills and
 * that each GL.LINES pair stamps at its first vertex; GL.QUADS draw nothing and only keep their
 * vertices.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine {

	public enum RenderTextureFormat { ARGB32 }

	public enum FilterMode { Point, Bilinear }

	public class RenderTexture {
		public static RenderTexture active;

		public int width, height;
		public FilterMode filterMode = FilterMode.Bilinear;
		// 0xAARRGGBB, bottom row first.
		public uint[] pixels;

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) {
			this.width = width;
			this.height = height;
			pixels = new uint[width * height];
		}
	}

	public class Material {
		// What SetTexture set, for the host to read.
		public Dictionary<int, RenderTexture> textures = new Dictionary<int, RenderTexture>();

		public bool SetPass(int pass) {
			return true;
		}

		public void SetTexture(int nameID, RenderTexture value) {
			textures[nameID] = value;
		}
	}

	public static class GL {
		public const int LINES = 1;
		public const int QUADS = 7;

		static int mode, vertices;
		static uint colour;
		// The pixel matrix as the left, right, bottom and top edges of the render target.
		static float[] matrix = { 0, 1, 0, 1 };
		static Stack<float[]> saved = new Stack<float[]>();
		// The vertices of the last GL.QUADS, for the tests to read.
		public static List<Vector3> quadVertices = new List<Vector3>();

		static uint Pack(UnityEngine.Color c) {
			return (uint)(c.a * 255 + 0.5f) << 24 | (uint)(c.r * 255 + 0.5f) << 16 | (uint)(c.g * 255 + 0.5f) << 8 | (uint)(c.b * 255 + 0.5f);
		}

		public static void PushMatrix() {
			saved.Push(matrix);
		}

		public static void PopMatrix() {
			matrix = saved.Pop();
		}

		public static void LoadPixelMatrix(float left, float right, float bottom, float top) {
			matrix = new float[] { left, right, bottom, top };
		}

		public static void MultMatrix(Matrix4x4 m) {
		}

		public static void Begin(int mode) {
			GL.mode = mode;
			vertices = 0;
			if (mode == QUADS) {
				quadVertices.Clear();
			}
		}

		public static void End() {
			mode = 0;
		}

		public static void Color(UnityEngine.Color c) {
			colour = Pack(c);
		}

		public static void TexCoord2(float x, float y) {
		}

		public static void Vertex3(float x, float y, float z) {
			RenderTexture t = RenderTexture.active;
			if (mode == QUADS) {
				quadVertices.Add(new Vector3(x, y, z));
			}
			if (mode != LINES || vertices++ % 2 != 0 || t == null) {
				return;
			}
			int px = (int)Math.Floor((x - matrix[0]) * t.width / (matrix[1] - matrix[0]));
			int py = (int)Math.Floor((y - matrix[2]) * t.height / (matrix[3] - matrix[2]));
			if (px >= 0 && px < t.width && py >= 0 && py < t.height) {
				t.pixels[py * t.width + px] = colour;
			}
		}

		public static void Clear(bool clearDepth, bool clearColor, UnityEngine.Color backgroundColor) {
			if (clearColor && RenderTexture.active != null) {
				Array.Fill(RenderTexture.active.pixels, Pack(backgroundColor));
			}
		}
	}
}
