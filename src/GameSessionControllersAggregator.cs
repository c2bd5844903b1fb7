using System.IO;
using UnityEngine;

public static class GameSessionControllersAggregator
{
	/// <summary>
	/// The full path of a file in the save folder.
	/// </summary>
	public static string GetFullSavePath(string fileName)
	{
		return Path.Combine(Application.persistentDataPath, fileName);
	}
}
