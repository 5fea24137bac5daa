// Stand-in for QuikGraph.Graphviz: writes a QuikGraph graph as Graphviz DOT text, with per-vertex and
// per-edge labels supplied through the FormatVertex/FormatEdge events.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace QuikGraph.Graphviz
{
	/// <summary>Turns a graph into Graphviz DOT text and hands it to a dot engine.</summary>
	public class GraphvizAlgorithm<TVertex, TEdge>
		where TEdge : IEdge<TVertex>
	{
		private readonly IEdgeListGraph<TVertex, TEdge> _graph;

		public GraphvizAlgorithm(IEdgeListGraph<TVertex, TEdge> graph)
		{
			_graph = graph ?? throw new ArgumentNullException(nameof(graph));
		}

		/// <summary>Raised once per vertex before it is written; set the label on VertexFormat.</summary>
		public event EventHandler<FormatVertexEventArgs<TVertex>> FormatVertex;

		/// <summary>Raised once per edge before it is written; set the label on EdgeFormat.</summary>
		public event EventHandler<FormatEdgeEventArgs<TVertex, TEdge>> FormatEdge;

		/// <summary>Writes the DOT text of the graph, passes it to the engine with the output path and
		/// returns what the engine returns.</summary>
		public string Generate(IDotEngine dot, string outputFileName)
		{
			if (dot == null)
				throw new ArgumentNullException(nameof(dot));
			return dot.Run(Generate(), outputFileName);
		}

		/// <summary>The DOT text of the graph.</summary>
		public string Generate()
		{
			var text = new StringBuilder();
			text.Append(_graph.IsDirected ? "digraph G {" : "graph G {").Append('\n');

			var ids = new Dictionary<TVertex, int>();
			foreach (var vertex in _graph.Vertices)
			{
				var id = ids.Count;
				ids.Add(vertex, id);
				var args = new FormatVertexEventArgs<TVertex>(vertex, new GraphvizVertex());
				FormatVertex?.Invoke(this, args);
				text.Append(id.ToString(CultureInfo.InvariantCulture));
				if (args.VertexFormat.Label != null)
					text.Append(" [label=").Append(Quote(args.VertexFormat.Label)).Append(']');
				text.Append(";\n");
			}

			var arrow = _graph.IsDirected ? " -> " : " -- ";
			foreach (var edge in _graph.Edges)
			{
				var args = new FormatEdgeEventArgs<TVertex, TEdge>(edge, new GraphvizEdge());
				FormatEdge?.Invoke(this, args);
				text.Append(ids[edge.Source].ToString(CultureInfo.InvariantCulture))
					.Append(arrow)
					.Append(ids[edge.Target].ToString(CultureInfo.InvariantCulture));
				if (args.EdgeFormat.Label.Value != null)
					text.Append(" [label=").Append(Quote(args.EdgeFormat.Label.Value)).Append(']');
				text.Append(";\n");
			}

			text.Append("}\n");
			return text.ToString();
		}

		private static string Quote(string value)
		{
			var text = new StringBuilder(value.Length + 2).Append('"');
			foreach (var c in value)
			{
				switch (c)
				{
					case '"': text.Append("\\\""); break;
					case '\\': text.Append("\\\\"); break;
					case '\n': text.Append("\\n"); break;
					case '\r': break;
					default: text.Append(c); break;
				}
			}
			return text.Append('"').ToString();
		}
	}

	/// <summary>Formatting of one vertex.</summary>
	public class GraphvizVertex
	{
		public string Label { get; set; }
	}

	/// <summary>Formatting of one edge.</summary>
	public class GraphvizEdge
	{
		public GraphvizEdgeLabel Label { get; set; } = new GraphvizEdgeLabel();
	}

	/// <summary>The label of an edge.</summary>
	public class GraphvizEdgeLabel
	{
		public string Value { get; set; }
	}

	public class FormatVertexEventArgs<TVertex> : EventArgs
	{
		public FormatVertexEventArgs(TVertex vertex, GraphvizVertex vertexFormat)
		{
			Vertex = vertex;
			VertexFormat = vertexFormat;
		}

		public TVertex Vertex { get; }
		public GraphvizVertex VertexFormat { get; }
	}

	public class FormatEdgeEventArgs<TVertex, TEdge> : EventArgs
		where TEdge : IEdge<TVertex>
	{
		public FormatEdgeEventArgs(TEdge edge, GraphvizEdge edgeFormat)
		{
			Edge = edge;
			EdgeFormat = edgeFormat;
		}

		public TEdge Edge { get; }
		public GraphvizEdge EdgeFormat { get; }
	}
}
