/*
 * Packs greyscale inputs into an RGBA texture. Each output pixel takes its low byte from red and
 * its top byte from alpha, and its green and blue bytes are left zero.
 */
using UnityEngine;

namespace JALVIVIK.MaterialGraph {
	public class CombineChannels : Node {
		[Input] public Texture8 red;
		[Input] public Texture8 green;
		[Input] public Texture8 blue;
		[Input] public Texture8 alpha;
		[Output] public Texture32 output;

		public override void Init(Graph parent = null) {
	        base.Init(parent);
	        if (graph != null) {
				output = new Texture32(graph.textureSize);
	        }
	    }
		
		private void ReadInputs() {
			ReadValue<Texture8>("red", out red);
			ReadValue<Texture8>("alpha", out alpha);
		}
		
		public override void Process() {
			ReadInputs();

			int pixelCount = graph.textureSize * graph.textureSize;
			for (int i = 0; i < pixelCount; i++) {
				uint a = (uint)alpha.bytes[i];
				uint r = (uint)red.bytes[i];
				// For example, red 0x40 and alpha 0x80 give 0x80000040.
				output.pixels[i] = (a << 24) | r;
			}
		}

		public override void Destroy() {
			output.Destroy();
		}
	}
}
