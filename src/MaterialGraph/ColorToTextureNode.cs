/*
 * Fills a Unity RGBA32 texture of the graph's size with one input colour on each Process. The
 * colour is packed into a uint with red lowest and alpha 255, repeated across a pixel array,
 * copied to bytes, and uploaded with LoadRawTextureData and Apply.
 */
using System;
using UnityEngine;

namespace JALVIVIK.MaterialGraph {
	public class ColorToTextureNode : Node {
		[Input] public Color color;
		[Output] public Texture2D texture;

		public override void Init(Graph parent = null) {
			base.Init(parent);
			if (graph != null) {
				texture = new Texture2D(graph.textureSize, graph.textureSize, TextureFormat.RGBA32, false);
			}
		}

		private void ReadInputs() {
			ReadValue<Color>("color", out color);
		}

		public override void Process() {
			ReadInputs();
			
			byte r = ((Color32)color).r;
			byte g = ((Color32)color).g;
			byte b = ((Color32)color).b;

			uint value = (uint)(r | (g << 8) | (b << 16) | (255 << 24));
			uint[] pixels = new uint[graph.textureSize * graph.textureSize];
			for (int i = 0; i < graph.textureSize * graph.textureSize; i++) {
				pixels[i] = value;
			}
			// This uses four bytes per pixel. On a little-endian host, the red-lowest packing
			// lands in memory as R, G, B, A.
			byte[] bytes = new byte[graph.textureSize * graph.textureSize * 4];
			Buffer.BlockCopy(pixels, 0, bytes, 0,  graph.textureSize * graph.textureSize * 4);
			texture.LoadRawTextureData(bytes);
			texture.Apply();
		}

		public override void Destroy() {
			// Unity's bool conversion on Object also treats an already destroyed texture as false.
			if (texture) {
				DestroyImmediate(texture);
			}
		}
	}
}
