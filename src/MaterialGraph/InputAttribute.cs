using System;

namespace JALVIVIK.MaterialGraph {
	/// <summary>
	/// Marks a node field as an input port. Graph data may wire another node's field into it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class InputAttribute : Attribute {
	}
}
