using UnityEngine;
using System.Collections.Generic;

public class TreeStructure {
    
	public List<string> nodes;
	public List<Pair<int>> edges;
	
	// loads from a text file
	// Each non-empty line contains a node name, optionally followed by a tab
	// and a "," deliminated list of the nodes it is connected to.
	// "*" stands for the node on the previous line.
	public TreeStructure(string filepath)
    {
        nodes = new List<string>();
        edges = new List<Pair<int>>();

        TextAsset asset = (TextAsset) Resources.Load(filepath, typeof(TextAsset));
        if (asset == null)
		{
			Debug.LogError("file \"" + filepath + "\" not found");
			return;
		}

		string[] lines = asset.text.Split('\n');
		string previous = string.Empty;
		
		foreach (string _line in lines)
		{
			string line = _line.Trim ();
			if (line == string.Empty)
			{
				continue;
			}

			string[] tokenized = line.Split(new char[] {'\t'}, System.StringSplitOptions.RemoveEmptyEntries);
            string node = tokenized[0].Trim();
			nodes.Add (node);
			
			if (tokenized.Length == 2)
			{
                string[] linknames = tokenized[1].Split(',');
				foreach (string linkname_untrimmed in linknames)
				{
					string linkname = linkname_untrimmed.Trim();
					
					if (linkname == "*")
					{
						if (previous.Length == 0)
						{
							Debug.LogError("error on line \"" + _line + "\"");
						}
						AddEdge (previous, node);
					}
					else
					{
						AddEdge (linkname, node);
					}
				}
			}
			else if (tokenized.Length > 2)
			{
				Debug.LogError ("line \"" + _line + "\" has too many tokens"); 
			}
				
			previous = node;
		}
	}

	void AddEdge (string a, string b)
	{
		edges.Add (new Pair<int>(LevelIndex(a), LevelIndex(b)));
	}
		
	int LevelIndex (string n)
	{
		int i = nodes.IndexOf(n);
		if (i == -1)
		{
			Debug.LogError("level with name \"" + n + "\" not found");
		}
		return i;
	}
}
