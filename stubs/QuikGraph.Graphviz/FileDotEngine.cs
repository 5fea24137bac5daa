// Stand-in for QuikGraph.Graphviz: the dot engines that receive the generated DOT text.
using System.IO;

namespace QuikGraph.Graphviz
{
	/// <summary>Receives the DOT text of a graph.</summary>
	public interface IDotEngine
	{
		/// <summary>Handles the DOT text; returns the path of what was produced.</summary>
		string Run(string dot, string outputFileName);
	}

	/// <summary>Writes the DOT text to the output file as it is.</summary>
	public sealed class FileDotEngine : IDotEngine
	{
		public string Run(string dot, string outputFileName)
		{
			File.WriteAllText(outputFileName, dot);
			return outputFileName;
		}
	}
}
