/*
 * Reshapes a greyscale mask through a cubic curve scaled by a level input and writes a greyscale
 * output of the same size. Process reads both inputs, rebuilds a 256-entry lookup table, then maps
 * each input pixel through it.
 */
using UnityEngine;

namespace JALVIVIK.MaterialGraph {
	public class AdjustMaskNode : Node {
		[Input] public Texture8 mask;
		[Input] public float level;
		[Output] public Texture8 output;

		private byte[] lookup = new byte[256];

		public override void Init(Graph parent = null) {
	        base.Init(parent);
	        if (graph != null) {
				output = new Texture8(graph.textureSize);
	        }
	    }
		
		private void ReadInputs() {
			ReadValue<Texture8>("mask", out mask);
			ReadValue<float>("level", out level);
		}
		
		public override void Process() {
			ReadInputs();

			byte[] input = mask.bytes;

			// Entry i is clamp01((i/255 × level)³) × 255, truncated. With level 1, input 128 gives
			// 32. With level 2, input 128 already exceeds 1 before clamping, so it gives 255.
			for (var i = 0; i < 256; i++) {
				float normalized= (float) i / 255.0f;
				lookup[i] = (byte) (Mathf.Clamp01(Mathf.Pow(normalized * level, 3))*255.0f);
			}
			
			// Apply greyscale brightness
			int pixelCount = graph.textureSize * graph.textureSize;
			for (int i = 0; i < pixelCount; i++) {
				output.bytes[i] = lookup[input[i]];
			}
		}

		public override void Destroy() {
			output.Destroy();
		}
	}
}
