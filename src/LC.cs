using System.Collections.Generic;

/// <summary>
/// Localisation: the English text of a key, or the key itself where there is none.
/// </summary>
public static class LC
{
	private static readonly Dictionary<string, string> texts = new Dictionary<string, string>
	{
		{ "steam_failed_msg", "Steam has stopped. Your progress is kept for this session only." },
		{ "steam_failed_msg_ok", "OK" }
	};

	public static string T(string key)
	{
		string text;
		return texts.TryGetValue(key, out text) ? text : key;
	}
}
