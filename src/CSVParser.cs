using System.Collections.Generic;
using System.Text;

/// <summary>
/// Splits CSV text into rows and a row into fields. A field in quotes may hold commas and line
/// breaks, and "" in it stands for one quote.
/// </summary>
public static class CSVParser
{
	/// <summary>
	/// The text's rows without their line breaks; a break inside quotes stays in its row.
	/// </summary>
	public static List<string> GetLines(string text)
	{
		var lines = new List<string>();
		var line = new StringBuilder();
		var quoted = false;
		foreach (var c in text)
		{
			if (c == '"')
				quoted = !quoted;

			if (!quoted && (c == '\n' || c == '\r'))
			{
				if (line.Length > 0)
					lines.Add(line.ToString());
				line.Length = 0;
			}
			else
			{
				line.Append(c);
			}
		}
		if (line.Length > 0)
			lines.Add(line.ToString());
		return lines;
	}

	/// <summary>
	/// The row's fields, without their quotes.
	/// </summary>
	public static List<string> GetLine(string line)
	{
		var items = new List<string>();
		var item = new StringBuilder();
		var quoted = false;
		for (var i = 0; i < line.Length; ++i)
		{
			var c = line[i];
			if (c == '"' && quoted && i + 1 < line.Length && line[i + 1] == '"')
			{
				item.Append(c);
				++i;
			}
			else if (c == '"')
			{
				quoted = !quoted;
			}
			else if (c == ',' && !quoted)
			{
				items.Add(item.ToString());
				item.Length = 0;
			}
			else
			{
				item.Append(c);
			}
		}
		items.Add(item.ToString());
		return items;
	}
}
