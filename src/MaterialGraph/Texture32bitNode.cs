/*
 * Input node that unpacks a Unity texture of the graph's size into a Texture32. Set records the
 * source and its format, takes the raw bytes and marks the node INVALID. The next Process unpacks
 * them and marks the node COMPLETED, so later calls do nothing until Set runs again. Init calls
 * Set with the serialized source.
 */
using UnityEngine;

namespace JALVIVIK.MaterialGraph {
	public class Texture32bitNode : InputNode {
		public Texture2D input;
		[Output] public Texture32 texture;
		private TextureFormat format;
		private byte[] textureData;

		public override void Init(Graph parent = null) {
	        base.Init(parent);
	        if (graph != null) {
	        	texture = new Texture32(graph.textureSize);
	        	Set(input);
	        }
	    }

		/// <summary>
		/// A null argument returns early and keeps the previous input. Otherwise this resets status
		/// so the next Process unpacks again; a source not of the graph's size leaves the texture blank.
		/// </summary>
		public void Set(Texture2D newTexture) {
			if (newTexture == null) { return; }
			input = newTexture;
			if (input == null) { return; }
			if (graph != null) {
				// Set allocates a fresh buffer each time, replacing the one Init made.
				texture = new Texture32(graph.textureSize);
			}
			format = input.format;
			status = Status.INVALID;
			textureData = null;
			if (input.width != graph.textureSize || input.height != graph.textureSize) { return; }
			if (textureData == null || textureData.Length == 0) {
				textureData = input.GetRawTextureData();
			}
		}

		public override void Process() {
			if (input == null || textureData == null) { return; }
			if (status == Status.COMPLETED) { return; }
			// RGB24 takes three bytes per pixel and handles two pixels per pass. The first byte
			// becomes the low byte, and alpha is forced to 255.
			if (format == TextureFormat.RGB24) {
				for (int i = 0; i < graph.textureSize * graph.textureSize; i += 2) {
					byte b1 = textureData[i * 3 + 0];
					byte g1 = textureData[i * 3 + 1];
					byte r1 = textureData[i * 3 + 2];
					texture.pixels[i] = b1 | (uint)(g1 << 8) | (uint)(r1 << 16) | 0xFF000000u;
					byte b2 = textureData[i * 3 + 3];
					byte g2 = textureData[i * 3 + 4];
					byte r2 = textureData[i * 3 + 5];
					texture.pixels[i + 1] = b2 | (uint)(g2 << 8) | (uint)(r2 << 16) | 0xFF000000u;
				}
			} else if (format == TextureFormat.RGBA32) {
				for (int i = 0; i < graph.textureSize * graph.textureSize; i++) {
					// RGBA32 bytes are read in little-endian order, so bytes 10 20 30 40 give
					// 0x40302010.
					texture.pixels[i] = (uint)(textureData[i * 4] | textureData[i * 4 + 1] << 8 | textureData[i * 4 + 2] << 16 | textureData[i * 4 + 3] << 24);
				}
				status = Status.COMPLETED;
			}
			// Other formats leave the pixels as allocated, all zero, but still count as completed.
			status = Status.COMPLETED;
		}

		public override void Destroy() {
			texture.Destroy();
		}
	}
}
