/*
 * Fills its RGBA texture with one opaque colour on each Process. It writes the first pixel, then
 * repeatedly doubles the filled prefix with Array.Copy.
 */
using System;
using UnityEngine;

namespace JALVIVIK.MaterialGraph {
	public class UniformColorNode : InputNode {
		public Color color;
		[Output] public Texture32 texture;

		public override void Init(Graph parent = null) {
	        base.Init(parent);
	        if (parent != null) {
	        	texture = new Texture32(graph.textureSize);
	        }
	    }

		public override void Process() {
			byte r = ((Color32)color).r;
			byte g = ((Color32)color).g;
			byte b = ((Color32)color).b;
			uint[] values = new uint[1]{ (uint)(r | (g << 8) | (b << 16) | (255 << 24)) };

			Array.Copy(values, texture.pixels, values.Length);

			int pixelCount = texture.pixels.Length / 2;
			int k = values.Length;
			// For 16 pixels, k grows 1, 2, 4, 8, and the last copy fills pixels 8 to 15.
			for (; k < pixelCount; k <<= 1) {
				Array.Copy(texture.pixels, 0, texture.pixels, k, k);
			}
			Array.Copy(texture.pixels, 0, texture.pixels, k, texture.pixels.Length - k);
		}

		public override void Destroy() {
			texture.Destroy();
		}
	}
}
