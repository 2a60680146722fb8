/*
 * Shared shader property IDs and keyword strings for material setup, resolved once when each class
 * is first used.
 */
using UnityEngine;

namespace JALVIVIK.MaterialGraph
{
	// Model shader parameters
	public class ShaderParam
	{
       /// <summary>
       /// Shader.PropertyToID turns each name into an integer that Material setters accept, which
       /// avoids a string lookup on every call. Note that smoothness maps to _Glossiness.
       /// </summary>
       public static readonly int color = Shader.PropertyToID("_Color");
       public static readonly int metallic = Shader.PropertyToID("_Metallic");
       public static readonly int smoothness = Shader.PropertyToID("_Glossiness");
       public static readonly int emissionColor = Shader.PropertyToID("_EmissionColor");                   
       public static readonly int glossMapScale = Shader.PropertyToID("_GlossMapScale");
       public static readonly int occlusionStrength = Shader.PropertyToID("_OcclusionStrength");
       public static readonly int srcBlend = Shader.PropertyToID("_SrcBlend");
       public static readonly int dstBlend = Shader.PropertyToID("_DstBlend");	
	}

	// Model textures
	public class ShaderTexture
	{
		/// <summary>
		/// Texture slot IDs in the same ID form, for calls such as Material.SetTexture.
		/// </summary>
		public static readonly int main = Shader.PropertyToID("_MainTex");
		public static readonly int metallicSmoothness = Shader.PropertyToID("_MetallicGlossMap");
		public static readonly int normal = Shader.PropertyToID("_BumpMap");
		public static readonly int occlusion = Shader.PropertyToID("_OcclusionMap");
		public static readonly int emission = Shader.PropertyToID("_EmissionMap");	
	}

	// Model shader keyword parameters
	public class ShaderKeyword
	{
		/// <summary>
		/// These stay as strings because keyword calls such as Material.EnableKeyword take names
		/// rather than IDs.
		/// </summary>
		public static readonly string normal = "_NORMALMAP";
		public static readonly string metallicSmoothness = "_METALLICGLOSSMAP";
		public static readonly string emission = "_EMISSION";
	}
}
