/*
 * Derives a normal map from a height mask by comparing each pixel's left/right and up/down
 * neighbours. Red encodes the horizontal slope and green the vertical slope. Blue and alpha are
 * fixed at 255.
 */
using UnityEngine;

namespace JALVIVIK.MaterialGraph {
	public class Grayscale2NormalNode : Node {
		[Input] public Texture8 texture;		
		public float strength = 0.50f;

		[Output] public Texture32 output;

		public override void Init(Graph parent = null) {
	        base.Init(parent);
	        if (graph != null) {
				output = new Texture32(graph.textureSize);
	        }
	    }

		public override void Process() {
			this.ReadValue<Texture8>("texture", out texture);
			int textureSize = graph.textureSize;
			// Dividing by 255/strength maps a height byte to the range 0..strength. At strength
			// 0.5, byte 255 becomes 0.5.
			float scale = (255 / strength);

			// generate the normal from the slope at this pixel
			for (var y = 1; y < textureSize - 1; y++) {
				for (var x = 1; x < textureSize - 1; x++) {
					// read neightbooring pixels
					int i = textureSize * y + x;
					float sample0 = texture.bytes[i - 1]/scale;
					float sample1 = texture.bytes[i + 1]/scale;
					float sample2 = texture.bytes[i - textureSize]/scale;
					float sample3 = texture.bytes[i + textureSize]/scale;

					//compute the normal
					float a = (sample0 - sample1 + 1) * 0.5f;
					float b = (sample2 - sample3 + 1) * 0.5f;
					output.pixels[i] = (uint)((byte)(a * 255) | (byte)(b * 255) << 8 |( 0xFF << 16) | (255 << 24));
				}
			}
		}

		public override void Destroy() {
			output.Destroy();
		}
	}
}
