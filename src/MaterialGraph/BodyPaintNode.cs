	/*
	 * Paints an RGBA texture by blending a main colour and a stripe colour per pixel, using the
	 * stripe mask as the weight. Both colours are packed once, with red in the low byte and opaque
	 * alpha in the top byte. Each mask value then picks main, stripe or a mix of the two.
	 */
	using UnityEngine;

	namespace JALVIVIK.MaterialGraph {
		public class BodyPaintNode : Node {
			[Input] public Color mainColor;
			[Input] public Color stripeColor;			
			[Input] public Texture8 stripeMask;
			[Output] public Texture32 output;

			public override void Init(Graph parent = null) {
		        base.Init(parent);
		        if (graph != null) {
					output = new Texture32(graph.textureSize);
				}
			}
			

			private void ReadInputs() {
				ReadValue<Texture8>("stripeMask", out stripeMask);
				ReadValue<Color>("mainColor", out mainColor);
				ReadValue<Color>("stripeColor", out stripeColor);
			}

			public override void Process() {
				ReadInputs();
				// Output pixels stay null outside play mode, so Process does nothing there.
				if (output.pixels == null) { return; }

				byte mr = ((Color32)mainColor).r;
				byte mg = ((Color32)mainColor).g;
				byte mb = ((Color32)mainColor).b;				
				byte sr = ((Color32)stripeColor).r;
				byte sg = ((Color32)stripeColor).g;
				byte sb = ((Color32)stripeColor).b;

				uint main = (uint)(mr | (mg << 8) | (mb << 16) | (255 << 24));
				uint stripe = (uint)(sr | (sg << 8) | (sb << 16) | (255 << 24));

				int pixelCount = graph.textureSize * graph.textureSize;
				for (int i = 0; i < pixelCount; i++) {
					byte a = stripeMask.bytes[i];
					// Mask values 0 and 255 copy a colour exactly. The shift by 8 in the mix
					// divides by 256, so mixing at 255 would fall just short of the stripe colour,
					// for example 199 instead of 200.
					if (a == 0) {
						output.pixels[i] = main;
					} else if (a == 255) {
						output.pixels[i] = stripe;
					} else {
						// Red and blue are mixed together in one word and green separately, and
						// the masks drop any bits that spill into neighbouring channels. For
						// example, red going from 0 to 200 at mask 128 gives 100.
						uint rb = (main & 0x00FF00FF);
						uint g = ((main & 0xFF00));
						rb += ((stripe & 0x00FF00FF) - rb) * a >> 8;
						g  += ((stripe & 0xFF00) - g) * a >> 8;
						output.pixels[i] = 0xFF000000 | (rb & 0x00FF00FF) | (g & 0xFF00);
					}
				}
			}

			public override void Destroy() {
				output.Destroy();
			}			
		}
}
