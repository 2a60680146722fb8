using System;

namespace JALVIVIK.MaterialGraph {
	/// <summary>
	/// Marks a node field as an output port: a value the node computes for the nodes wired to it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class OutputAttribute : Attribute {
	}
}
