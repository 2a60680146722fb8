/*
 * Base class for material graph nodes, held as a ScriptableObject. Subclasses override Init to
 * allocate outputs once a graph is attached, Process to read inputs and compute outputs, and
 * Destroy to release them. ReadValue asks the graph which node and port feed a named input, then
 * reads that node's public field of the same name by reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace JALVIVIK.MaterialGraph {
	[Serializable]
	public class Node : ScriptableObject {
		[HideInInspector] public Vector2 position;
		public string GUID;
		/// <summary>
		/// This is a set, so adding the same GUID twice keeps only one entry.
		/// </summary>
		[NonSerialized] public HashSet<string> dependencies = new HashSet<string>();
		[NonSerialized] public Status status;
		[NonSerialized] public bool mainNode;

		protected Graph graph;
		public static Color orangeColor = new Color(1.0f, 0.64f, 0.0f);

		public virtual void Process() { }

        public virtual void Destroy() { }

		protected bool ReadValue<T>(string name, out T retVal) {
			retVal = default(T);
			string connectedPort;
			var connectedNode = graph.GetConnection(GUID, name, out connectedPort);

			// An unconnected input marks the node INVALID and leaves the out value at its default.
			if (connectedNode == null) {
				status = Status.INVALID;
				return false;
			}

			var inputs = connectedNode.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
			foreach (var input in inputs) {
				if (input.Name == connectedPort) {
					// If the field's type doesn't match T, this cast throws.
					retVal = (T)input.GetValue(connectedNode);
					return true;
				}
			}
			// When no public field matches the port name, this returns false and leaves status
			// unchanged.
			return false;
		}

		public virtual void Init(Graph parent = null) {
			// A null parent keeps the graph set by an earlier Init.
			if (parent != null) {
				graph = parent;
			}
	    }

		public void AddDependency(string guid) {
			dependencies.Add(guid);
		}

		Texture2D MakeTexure(int size, Color color) {
		    Color[] MyColors = new Color[size * size];
		    for (var i = 0; i < MyColors.Length; i++)
		    {
		        MyColors[i] = color;
		    }

		    var texture2d = new Texture2D(size, size);
		    texture2d.SetPixels(MyColors);
		    texture2d.Apply();

		    return texture2d;
		}

	}
}
