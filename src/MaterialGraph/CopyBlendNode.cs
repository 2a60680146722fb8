/*
 * Composites a foreground over a background through a greyscale mask into a new RGBA texture. Mask
 * 0 keeps the background pixel and mask 255 keeps the foreground pixel, alpha included. Any other
 * value mixes red, green and blue in proportion and sets alpha to 255.
 */
using UnityEngine;

namespace JALVIVIK.MaterialGraph {
	public class CopyBlendNode : Node {
		[Input] public Texture32 background;
		[Input] public Texture32 foreground;
		[Input] public Texture8 mask;
		[Output] public Texture32 output;

		public override void Init(Graph parent = null) {
	        base.Init(parent);
	        if (graph != null) {
				output = new Texture32(graph.textureSize);
	        }
	    }
		
		private void ReadInputs() {
			ReadValue<Texture32>("background", out background);
			ReadValue<Texture32>("foreground", out foreground);
			ReadValue<Texture8>("mask", out mask);
		}

		public override void Process() {
			ReadInputs();

			uint[] background = this.background.pixels;
			uint[] foreground = this.foreground.pixels;
			int pixelCount = graph.textureSize * graph.textureSize;

			for (int i = 0; i < pixelCount; i++) {
				byte a = mask.bytes[i];
				uint bg = background[i];
				if (a == 0) {
					output.pixels[i] = bg;
				} else {
					// The foreground is read only when the mask is non-zero.
					uint fg = foreground[i];
					if (a == 255) {
						output.pixels[i] = fg;
					} else {
						uint rb = bg & 0x00FF00FF;
						uint g = bg & 0xFF00;
						// The shift by 8 divides by 256, so green going from 0 to 255 at mask 128
						// gives 127.
						rb += ((fg & 0x00FF00FF) - rb) * a >> 8;
						g += ((fg & 0xFF00) - g) * a >> 8;
						output.pixels[i] = 0xFF000000 | (rb & 0x00FF00FF) | (g & 0xFF00);
					}
				}
			}
		}

		public override void Destroy() {
			output.Destroy();
		}
	}
}
