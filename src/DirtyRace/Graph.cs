/*
 * Holds the nodes and edges of a graph whose edge costs are distances between endpoint transforms.
 * AddEdge computes the cost and links the edge into both endpoint Nodes' edge lists, and
 * ResetNodes clears the seen, path, cost, predict and flag fields on every node.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.DirtyRace {
    public class Graph {
        private List<Node> nodes = new List<Node>();
        private List<Edge> edges = new List<Edge>();

        public int nodeCount {
            get {
                return nodes.Count;
            }
        }

        public int edgeCount {
            get {
                return edges.Count;
            }
        }

        public void AddNode(Node node)
        {
            nodes.Add(node);
        }

        public void ResetNodes()
        {
            for (int i = 0; i < nodeCount; i++) {
                Node node = nodes[i];
                node.seen = false;
                node.path_from = null;
                node.cost = 0;
                node.predict = 0;
                node.next = false;
                node.target = false;
            }
        }

        public void AddEdge(Edge edge)
        {
            // Cost is the straight-line distance when the edge is added, and later node moves do
            // not update it.
            edge.cost = Vector3.Distance(edge.first.transform.position, edge.second.transform.position);
            edges.Add(edge);
            // edges must be added to both nodes at the endpoints
            edge.first.GetComponent<Node>().edges.Add(edge);
            edge.second.GetComponent<Node>().edges.Add(edge);
        }
    }
}
