// The start: does the engine's part for SDK.cs. It loads the scene, then runs a frame after each line of standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The engine's part: the scene's assets and objects, the frames and the input lines.
/// </summary>
public class Example
{
	const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

	static readonly string[] Stats = { "kills", "wins" };

	/// <summary>
	/// The scene's values for the stores, set on the SDK object as FullInspector would.
	/// </summary>
	public static uint appID = 1234560;
	public static string clientID = "example_client", clientSecret = "example_secret";
	public const string achievementSetID = "EXAMPLE_ACHIEVEMENTS";

	public readonly Balance.GameSettings settings = new Balance.GameSettings();
	public readonly Achievements achievements = new Achievements();

	readonly string store;
	readonly List<GameObject> objects = new List<GameObject>();

	public Example(string store)
	{
		this.store = store;
		settings.tagSettings.tags[typeof(PlayerStatTag)] = new List<string>(Stats);
		achievements.Achs.Add(Ach("first_blood", "coins", 100, 1));
		achievements.Achs.Add(Ach("veteran", "gems", 5, 10, 3));
		settings.WorldGenerationSettings.ArcticBaseConfig.characters.AllCharacters.Add(new Balance.CharacterDescription { name = "Scout", UnlockAchievement = achievements.Achs[0] });
		Balance.GameSettings.Instance = settings;
		Load();
	}

	/// <summary>
	/// An achievement that needs each stat at the value given in Stats' order, and rewards an amount of a resource.
	/// </summary>
	static Achievement Ach(string name, string resource, int amount, params int[] values)
	{
		var ach = new Achievement { name = name };
		for (var i = 0; i < values.Length; ++i)
			ach.Conditions.Add(new Achievement.StatCondition { stat = new PlayerStatTag { name = Stats[i] }, value = values[i] });
		ach.Actions.Add(new Achievement.AddResourceAction { resource = resource, amount = amount });
		return ach;
	}

	/// <summary>
	/// Loads the scene: a GamePanel, and the SDK object, whose values are set before it is activated.
	/// </summary>
	public void Load()
	{
		var panel = new GameObject("GamePanel");
		panel.AddComponent<GamePanel>();
		var go = new GameObject("SDK");
		go.SetActive(false);
		var sdk = go.AddComponent<SDK>();
		objects.Add(panel);
		objects.Add(go);

		var impl = store == null ? null : Activator.CreateInstance(typeof(SDK).GetNestedType(store, BindingFlags.NonPublic), true);
		Set(sdk, "impl", impl);
		Set(sdk, "appID", appID);
		typeof(SDK).GetProperty("Achievements").SetValue(sdk, achievements);
		Set(impl, "clientID", clientID);
		Set(impl, "clientSecret", clientSecret);
		Set(impl, "achievementSetID", achievementSetID);
		if (store == "OriginSDK")
		{
			Origin.SDK.AchievementSetName = achievementSetID;
			Set(sdk, "csvOriginIDs", Path.Combine(AppContext.BaseDirectory, "origin_ids.csv"));
			Press(sdk, "FillOriginIDs");
		}
		go.SetActive(true);
	}

	static void Set(object target, string field, object value)
	{
		var info = target == null ? null : target.GetType().GetField(field, Members);
		if (info != null)
			info.SetValue(target, value);
	}

	static void Press(SDK sdk, string button)
	{
		typeof(SDK).GetMethod(button, Members).Invoke(sdk, BindingFlags.DoNotWrapExceptions, null, null, null);
	}

	/// <summary>
	/// Destroys every object of the scene; the live SDK shuts its store down.
	/// </summary>
	public void Quit()
	{
		objects.ForEach(UnityEngine.Object.Destroy);
		objects.Clear();
	}

	public void Frame()
	{
		objects.ForEach(go => go.SendMessage("Update"));
	}

	/// <summary>
	/// Carries out one input line; returns what it shows, or null.
	/// </summary>
	public string Command(string line)
	{
		var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		var sdk = SDK.Instance;
		switch (words.Length > 0 ? words[0] : string.Empty)
		{
			case "set":
				sdk.SetStat(new PlayerStatTag { name = words[1] }, int.Parse(words[2]));
				return null;
			case "get":
				return string.Format("{0} = {1}", words[1], sdk.GetStat(new PlayerStatTag { name = words[1] }));
			case "unlock":
				sdk.SetAchievement(Find(words[1]));
				return null;
			case "has":
				return string.Format("{0}: {1}", words[1], sdk.GetAchievement(Find(words[1])) ? "unlocked" : "locked");
			case "res":
				int value;
				R.game.env.resources.TryGetValue(words[1], out value);
				return string.Format("{0} = {1}", words[1], value);
			case "update":
				Press(sdk, "UpdateStats");
				return null;
			case "reset":
				sdk.ResetStats();
				return null;
			case "focus":
				objects.ForEach(go => go.SendMessage("OnApplicationFocus", true));
				return null;
			case "load":
				Load();
				return null;
			case "restart":
				Quit();
				Load();
				return null;
			case "steam-quit":
				Steamworks.SteamAPI.SteamRunning = false;
				return null;
		}
		throw new ArgumentException(string.Format("Unknown line: {0}", line));
	}

	Achievement Find(string name)
	{
		var ach = achievements.Achs.Find(a => a.name == name);
		if (ach == null)
			throw new ArgumentException(string.Format("No achievement {0}", name));
		return ach;
	}

	public static void Main(string[] args)
	{
		var example = new Example(args.Length > 0 ? args[0] : null);
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			try
			{
				var shown = example.Command(line);
				if (shown != null)
					Console.WriteLine(shown);
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error: {0}", ex.Message);
			}
			try
			{
				example.Frame();
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error: {0}", ex.Message);
			}
		}
		example.Quit();
	}
}
