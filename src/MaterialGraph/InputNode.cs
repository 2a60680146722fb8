using UnityEngine;

namespace JALVIVIK.MaterialGraph {
	/// <summary>
	/// A named graph input, the sibling of OutputNode. The Graph setters find it by nodeName.
	/// Subclasses hold colours and textures. The plain InputNode holds the values that no
	/// subclass holds: SetFloat writes floatValue, SetInt writes intValue and SetStripe writes
	/// textAsset, and other nodes read them through those ports.
	/// </summary>
	public class InputNode : Node {
		public string nodeName;
		[Output] public float floatValue;
		[Output] public int intValue;
		[Output] public TextAsset textAsset;
	}
}
