/*
 * Plain pixel buffers for graph nodes: Texture32 holds packed RGBA uints, and Texture8 holds one
 * byte per pixel. The arrays are allocated only in play mode and stay null elsewhere. Destroy only
 * drops the array.
 */
using UnityEngine;

namespace JALVIVIK.MaterialGraph {
	public class Texture32 : UnityEngine.Object {
		public uint[] pixels;

		public Texture32(int textureSize) {
			if (Application.isPlaying) {
				pixels = new uint[textureSize * textureSize];
			}
		}

		public void Destroy() {
			pixels = null;
		}
	}

	public class Texture8 : UnityEngine.Object {
		public byte[] bytes;

		public Texture8(int textureSize = 0) {
			// Size 0, the default, also leaves bytes null.
			if (Application.isPlaying && textureSize > 0) {
				bytes = new byte[textureSize * textureSize];
			}
		}
		public void Destroy() {
			bytes = null;
		}
	}
}
