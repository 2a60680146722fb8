/*
 * A Node subtype whose only addition is a name field.
 */
using UnityEngine;

namespace JALVIVIK.MaterialGraph {
	public class OutputNode : Node {
		public string nodeName;
	}
}
