/*
 * Blends two greyscale masks pixel by pixel according to the selected mode. Process reads both
 * inputs and returns early if either one is null. Most modes pick a per-pixel delegate that one
 * shared loop calls. Lighten and Subtract run their own loops and return before the shared loop.
 */
using UnityEngine;

namespace JALVIVIK.MaterialGraph {
	public class GrayscaleBlendNode : Node {
		[Input] public Texture8 a;
		[Input] public Texture8 b;
		public Mode mode;
		[Output] public Texture8 output;
		/// <summary>
		/// Reassigned on each Process from the mode. It holds the function the shared loop calls
		/// for each pixel.
		/// </summary>
		private BlendDelegate blendDelegate;
		public enum Mode {
			Normal,
	        Lighten,
			Darken,
			Multiply,
			Average,
			Add,
			Subtract
		};
		private delegate byte BlendDelegate(byte a, byte b);

		public override void Init(Graph parent = null) {
	        base.Init(parent);
	        if (graph != null) {
				output = new Texture8(graph.textureSize);
	        }
	    }

	    private void ReadInputs() {
	    	ReadValue<Texture8>("a", out a);
			ReadValue<Texture8>("b", out b);
		}

		public override void Process() {
			ReadInputs();
			// When either input read yields null, nothing is written and the previous output
			// stays.
			if (a == null || b == null) { return; }
			int pixelCount = graph.textureSize * graph.textureSize;
			switch (mode) {
				case Mode.Normal:
					blendDelegate = BlendNormal;
					break;
				case Mode.Lighten:
					Lighten(pixelCount); return;
				case Mode.Darken:
					blendDelegate = BlendDarken;
					break;
				case Mode.Multiply:
					blendDelegate = BlendMultply;
					break;
				case Mode.Average:
					blendDelegate = BlendAverage;
					break;
				case Mode.Add:
					blendDelegate = BlendAdd;
					break;
				case Mode.Subtract:
					Subtract(pixelCount); return;
			}
			for (int i = 0; i < (graph.textureSize * graph.textureSize); i++) {
				output.bytes[i] = blendDelegate(a.bytes[i], b.bytes[i]);
			}
		}

		byte BlendNormal(byte a, byte b) {
			return a;
		}

		byte BlendLighten(byte a, byte b) {
			return b > a ? b : a;
		}

		byte BlendDarken(byte a, byte b) {
			return b > a ? a : b;
		}

		/// <summary>
		/// The bytes widen to int before multiplying, so 255×255 fits. For example, 128×200/255
		/// gives 100.
		/// </summary>
		byte BlendMultply(byte a, byte b) {
			return (byte)((uint)(a * b) / 255u);
		}

		/// <summary>
		/// For example, (100+201)/2 gives 150, truncated.
		/// </summary>
		byte BlendAverage(byte a, byte b) {
			return (byte)((uint)(a + b) / 2u);
		}

		/// <summary>
		/// Sums clamp at 255, so 200+100 gives 255.
		/// </summary>
		byte BlendAdd(byte a, byte b) {
			uint c = (uint)a + (uint)b;
			if (c > 255) { return 255; }
			return (byte)c;
		}
		
		void Lighten(int pixelCount) {
			byte[] aa = a.bytes;
			byte[] bb = b.bytes;
			for (int i = 0; i < pixelCount; i++) {
				byte x = aa[i];
				byte y = bb[i];
				output.bytes[i] = y > x ? y : x;
			}
		}
		
		void Subtract(int pixelCount) {
			byte[] aa = a.bytes;
			byte[] bb = b.bytes;
			for (int i = 0; i < pixelCount; i++) {
				byte x = aa[i];
				byte y = bb[i];
				// The result clamps at zero instead of wrapping: 50 minus 80 gives 0, and 80 minus
				// 50 gives 30.
				output.bytes[i] = (byte)(y > x ? 0 : x - y);
			}
		}		

		public override void Destroy() {
			output.Destroy();
		}
	}
}
