/*
 * Turns the Texture32 feeding its input into a Unity RGBA32 texture, rebuilding it and replacing
 * the previous one on each Process.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace JALVIVIK.MaterialGraph {
	public class TextureOutputNode : OutputNode {
		[GraphOutput] public Texture32 texture;
		[NonSerialized] public Texture2D output;
		public bool sync = false;

		public override void Process() {
			ReadValue<Texture32>("texture", out texture);
			if (texture.pixels == null) { return; }		// All we can do is wait

			// Pinning keeps the managed array from moving while LoadRawTextureData reads it
			// through a raw pointer. The finally block frees the pin even if loading throws.
			GCHandle pinnedPixels = GCHandle.Alloc(texture.pixels, GCHandleType.Pinned);
			try {
				if (output != null) {
					DestroyImmediate(output);
				}
				IntPtr pinnedBuffer = pinnedPixels.AddrOfPinnedObject();
				output = new Texture2D(graph.textureSize, graph.textureSize, TextureFormat.RGBA32, false);
				// This copies four bytes per pixel, so a 256×256 texture copies 262144 bytes.
				output.LoadRawTextureData(pinnedBuffer, graph.textureSize * graph.textureSize * 4);
				output.Apply();
			} finally {
				if (pinnedPixels.IsAllocated) {
					pinnedPixels.Free();
				}
			}
		}
		
		public override void Destroy() {
			if (output) {
				DestroyImmediate(output);
			}
		}
	}
}
