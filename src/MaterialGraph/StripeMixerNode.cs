/*
 * Builds a greyscale mask by summing up to eight run-length-encoded stripe layers chosen by bit
 * flags. Init reads the eight TextAsset inputs once and keeps their bytes. Each Process reads the
 * flags, adds every enabled layer into a 16-bit buffer, then clamps the sums to 255 in the output
 * mask.
 */
using UnityEngine;

namespace JALVIVIK.MaterialGraph {
	public class StripeMixerNode : Node {
		[Input] public int flags;
		[Input] public TextAsset stripe1;
		[Input] public TextAsset stripe2;
		[Input] public TextAsset stripe3;
		[Input] public TextAsset stripe4;
		[Input] public TextAsset stripe5;
		[Input] public TextAsset stripe6;
		[Input] public TextAsset stripe7;
		[Input] public TextAsset stripe8;
		[Output] public Texture8 texture;

		/// <summary>
		/// These are filled only in Init, so later changes to the connected assets aren't seen
		/// until Init runs again.
		/// </summary>
		private byte[] stripe1Array;		
		private byte[] stripe2Array;		
		private byte[] stripe3Array;		
		private byte[] stripe4Array;		
		private byte[] stripe5Array;		
		private byte[] stripe6Array;		
		private byte[] stripe7Array;		
		private byte[] stripe8Array;		

		public override void Init(Graph parent = null) {
	        base.Init(parent);
	        if (graph != null) {
				texture = new Texture8(graph.textureSize);
				this.ReadValue<TextAsset>("stripe1", out this.stripe1);
				this.ReadValue<TextAsset>("stripe2", out this.stripe2);
				this.ReadValue<TextAsset>("stripe3", out this.stripe3);
				this.ReadValue<TextAsset>("stripe4", out this.stripe4);
				this.ReadValue<TextAsset>("stripe5", out this.stripe5);
				this.ReadValue<TextAsset>("stripe6", out this.stripe6);
				this.ReadValue<TextAsset>("stripe7", out this.stripe7);
				this.ReadValue<TextAsset>("stripe8", out this.stripe8);

				if (this.stripe1 != null) { stripe1Array = stripe1.bytes; }
				if (this.stripe2 != null) { stripe2Array = stripe2.bytes; }
				if (this.stripe3 != null) { stripe3Array = stripe3.bytes; }
				if (this.stripe4 != null) { stripe4Array = stripe4.bytes; }
				if (this.stripe5 != null) { stripe5Array = stripe5.bytes; }
				if (this.stripe6 != null) { stripe6Array = stripe6.bytes; }
				if (this.stripe7 != null) { stripe7Array = stripe7.bytes; }
				if (this.stripe8 != null) { stripe8Array = stripe8.bytes; }
	        }
	    }

	    private void ReadInputs() {
	    	ReadValue<int>("flags", out flags);
	    }
	    
		public override void Process() {
			ReadInputs();
			if (texture.bytes == null) { return; }

			// Shorts can hold the sum of eight layers, 8 × 255 = 2040, which would wrap as bytes.
			short[] buffer = new short[graph.textureSize * graph.textureSize];
			// Bit 0 enables stripe 1, up to bit 7 for stripe 8. For example, flags 5 (binary 101)
			// applies stripes 1 and 3. Layers with no asset are skipped.
			if ((flags & 1 << 0) != 0) { ApplyStripe(ref buffer, stripe1Array); }
			if ((flags & 1 << 1) != 0) { ApplyStripe(ref buffer, stripe2Array); }
			if ((flags & 1 << 2) != 0) { ApplyStripe(ref buffer, stripe3Array); }
			if ((flags & 1 << 3) != 0) { ApplyStripe(ref buffer, stripe4Array); }
			if ((flags & 1 << 4) != 0) { ApplyStripe(ref buffer, stripe5Array); }
			if ((flags & 1 << 5) != 0) { ApplyStripe(ref buffer, stripe6Array); }
			if ((flags & 1 << 6) != 0) { ApplyStripe(ref buffer, stripe7Array); }
			if ((flags & 1 << 7) != 0) { ApplyStripe(ref buffer, stripe8Array); }

			for (int i = 0; i < buffer.Length; i++) {
				short b = buffer[i];
				// Sums above 255 saturate to 255.
				if (b < 256) {
					texture.bytes[i] = (byte)b;
				} else {
					texture.bytes[i] = 0xFF;
				}
			}
		}

		/// <summary>
		/// Decodes one layer and adds it into buf, starting at pixel 0. Each record begins with a
		/// 16-bit run, and decoding stops once fewer than two bytes remain.
		/// </summary>
		void ApplyStripe(ref short[] buf, byte[] bytes) {
			if (bytes == null) { return; }
			for (int i = 0, j = 0; i < bytes.Length - 1; ) {
				// Read a little-endian 16-bit signed run length
				short run = (short) (bytes[i] + (bytes[i + 1]<<8));

				// A negative run is a fill: the next byte is added to -run pixels. For example, FD
				// FF 80 adds 128 to three pixels. Opacity 0 just skips those pixels.
				if (run < 0) {
					byte opacity = bytes[i + 2];
					if (opacity == 0) {
						j -= run;
						i += 3;
						continue;
					}
					while (run < 0) {
						buf[j++] += opacity;
						run++;
					}
					i += 3;
				} else {
					// A positive run is followed by that many literal bytes, one per pixel. For
					// example, 02 00 10 20 adds 16 and 32.
					i += 2;
					while (run > 0) {
						buf[j++] += bytes[i];
						run--;
						i++;
					}
				}
			}
		}

		public override void Destroy() {
			texture.Destroy();
		}
	}
}
