namespace JALVIVIK.MaterialGraph {
	/// <summary>
	/// Build state of a node. INVALID means the node must run on the next build; COMPLETED means
	/// its output is up to date, so the graph skips it until a setter or Init makes it INVALID.
	/// </summary>
	public enum Status {
		INVALID,
		COMPLETED
	}
}
