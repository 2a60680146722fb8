using System;

namespace JALVIVIK.MaterialGraph {
	/// <summary>
	/// Marks the input port of an output node, the field that receives the graph's final result.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class GraphOutputAttribute : Attribute {
	}
}
