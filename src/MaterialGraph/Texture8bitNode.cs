using System;
using UnityEngine;

namespace JALVIVIK.MaterialGraph {
	/// <summary>
	/// Input node that copies a single-channel texture straight into a Texture8.
	/// </summary>
	public class Texture8bitNode : InputNode {
		public Texture2D input;
		[Output] public Texture8 texture;
		private TextureFormat format;
		private byte[] textureData;

		public override void Init(Graph parent = null) {
	        base.Init(parent);
	        if (graph != null) {
	        	texture = new Texture8(graph.textureSize);
	        	Set(input);
	        }
	    }

		public void Set(Texture2D newTexture) {
			if (newTexture == null) { return; }
			input = newTexture;
			if (input == null) { return; }
			textureData = null;
			// Only a source of exactly textureSize squared and in Alpha8 or R8 is accepted.
			// Anything else leaves no raw data.
			if (input.width != graph.textureSize || input.height != graph.textureSize) {
				return;
			}
			format = input.format;
			if (format != TextureFormat.Alpha8 && format != TextureFormat.R8) {
				return;
			}
			textureData = input.GetRawTextureData();
		}

		/// <summary>
		/// Copies one byte per pixel, so the raw data must hold at least textureSize squared bytes.
		/// Without raw data the mask is cleared.
		/// </summary>
		public override void Process() {
			if (textureData == null) { Array.Clear(texture.bytes, 0, texture.bytes.Length); return; }
			Buffer.BlockCopy(textureData, 0, texture.bytes, 0, graph.textureSize * graph.textureSize);
		}

		public override void Destroy() {
			textureData = null;
			texture.Destroy();
		}
	}
}
