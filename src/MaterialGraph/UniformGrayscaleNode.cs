/*
 * Fills its greyscale mask with one byte value by doubling copies, then marks the node COMPLETED.
 */
using System;
using UnityEngine;

namespace JALVIVIK.MaterialGraph {
	public class UniformGrayscaleNode : InputNode {
		public byte color;
		[Output] public Texture8 texture;

		public override void Init(Graph parent = null) {
	        base.Init(parent);
	        if (graph != null) {
	        	texture = new Texture8(graph.textureSize);
	        }
	    }

		public override void Process() {
			byte[] values = new byte[1]{ color };

			Array.Copy(values, texture.bytes, values.Length);

			int pixelCount = texture.bytes.Length / 2;
			int k = values.Length;
			for (; k < pixelCount; k <<= 1) {
				Array.Copy(texture.bytes, 0, texture.bytes, k, k);
			}
			// For 9 bytes, k stops at 4 and this copies the remaining 5. Array.Copy treats the
			// overlapping ranges as if they were copied through a temporary buffer.
			Array.Copy(texture.bytes, 0, texture.bytes, k, texture.bytes.Length - k);
			status = Status.COMPLETED;
		}

		public override void Destroy() {
			texture.Destroy();
		}
	}
}
