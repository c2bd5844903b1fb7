/*
 * Tests drive the example scene through each store backend with text commands, calling a frame
 * after each one. They check the command replies, the captured console log, PlayerPrefs, the
 * Origin stats file and, through reflection, private SDK fields. The constructor redirects the
 * console and sets R.game before any test calls Start. Dispose quits the example, resets the
 * static Steam, appID and clientID values that tests change, and deletes the Origin stats file so
 * the next test starts clean.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using Xunit;

// The SDK is a static singleton: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the stores through the example's scene, a frame after each line as the start does.
/// </summary>
public class SDKTests : IDisposable
{
	/// <summary>
	/// Collects all console output of one test, so Count can search messages the SDK prints.
	/// </summary>
	readonly StringWriter log = new StringWriter();
	Example example;

	public SDKTests()
	{
		// Must come before Start, or messages printed while the SDK starts are missed.
		Console.SetOut(log);
		R.game = new Game();
	}

	public void Dispose()
	{
		// Stays null when a test never reached Start or when Start threw.
		if (example != null)
			example.Quit();
		Steamworks.SteamAPI.SteamRunning = true;
		Example.appID = 1234560;
		Example.clientID = "example_client";
		File.Delete(OriginStatsFile);
	}

	static string OriginStatsFile
	{
		get { return GameSessionControllersAggregator.GetFullSavePath("origin_stats.csv"); }
	}

	void Start(string store)
	{
		example = new Example(store);
	}

	/// <summary>
	/// Returns only the reply to the last line, and null when no lines are given.
	/// </summary>
	string Run(params string[] lines)
	{
		string shown = null;
		foreach (var line in lines)
		{
			shown = example.Command(line);
			example.Frame();
		}
		return shown;
	}

	static string Impl()
	{
		// Names the backend type that SDK.Instance currently uses, read from its private impl
		// field.
		return typeof(SDK).GetField("impl", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(SDK.Instance).GetType().Name;
	}

	int Count(string text)
	{
		// Splitting on the text gives one piece more than there are matches: for example, "xAyA"
		// split on "A" gives three pieces, so the count is two.
		return log.ToString().Split(text).Length - 1;
	}

	[Fact]
	public void NoStoreRunsOnTempSDKAndOnlyTheFirstSDKLives()
	{
		Start(null);
		var first = SDK.Instance;
		Assert.Equal("TempSDK", Impl());
		Assert.Equal(1, Count("Please choose some sdk"));
		Assert.Equal("kills = 2", Run("set kills 2", "get kills"));

		// Loading again must keep the same SDK instance and the value already set.
		Run("load");
		Assert.Same(first, SDK.Instance);
		Assert.Equal("kills = 2", Run("get kills"));

		example.Quit();
		Assert.Null(SDK.Instance);
	}

	[Fact]
	public void LocalSDKKeepsValuesInPlayerPrefsUntilReset()
	{
		Start("LocalSDK");
		Assert.Equal("veteran: unlocked", Run("set kills 3", "unlock veteran", "restart", "has veteran"));
		Assert.Equal("kills = 3", Run("get kills"));

		Assert.Equal("kills = 0", Run("reset", "get kills"));
		Assert.Equal("veteran: locked", Run("restart", "has veteran"));
		Assert.Equal("kills = 0", Run("get kills"));
	}

	[Fact]
	public void ReachingTheConditionsUnlocksOnceWithRewardAndHero()
	{
		Start("TempSDK");
		Assert.Equal("first_blood: unlocked", Run("set kills 1", "has first_blood"));
		Assert.Equal("coins = 100", Run("set kills 2", "res coins"));
		Assert.Equal(1, Count("Scout: Scout_unlocked"));
		Assert.Equal("veteran: locked", Run("set wins 3", "has veteran"));
	}

	[Fact]
	public void UpdateStatsButtonWritesTheCacheAndUnlocks()
	{
		// The SDK reads kills = 5 into its cache at start, and the prefs are then zeroed, so only
		// a write-back by update can bring 5 back.
		PlayerPrefs.SetInt("kills", 5);
		PlayerPrefs.DeleteKey("first_blood");
		Start("LocalSDK");
		PlayerPrefs.SetInt("kills", 0);

		Run("update");
		Assert.Equal(5, PlayerPrefs.GetInt("kills"));
		Assert.Equal(1, PlayerPrefs.GetInt("first_blood"));
	}

	[Fact]
	public void StoresThatFailToStartFallBackToTempSDK()
	{
		// With appID 0, Steam cannot start, and a null clientID does the same for GOG.
		Example.appID = 0;
		Start("SteamSDK");
		Assert.Equal("TempSDK", Impl());
		example.Quit();

		Example.clientID = null;
		Start("GOGSDK");
		Assert.Equal("TempSDK", Impl());
		example.Quit();

		// A stats file naming a stat the game no longer has.
		Start("OriginSDK");
		Run("set wins 1", "restart");
		Assert.Equal("OriginSDK", Impl());
		example.Quit();
		// The saved file still holds wins, so the next load meets a stat the settings lack and
		// falls back.
		example.settings.tagSettings.tags[typeof(PlayerStatTag)].Remove("wins");
		example.Load();
		Assert.Equal("TempSDK", Impl());
	}

	[Fact]
	public void SteamValuesAreStoredAndReadBackAtStart()
	{
		Start("SteamSDK");
		Run("set kills 7", "unlock veteran", "restart");
		Assert.Equal("kills = 7", Run("get kills"));
		Assert.Equal("veteran: unlocked", Run("has veteran"));
		Assert.Equal(1, Count("Achievement veteran stored!"));
	}

	[Fact]
	public void SteamStoppingSwapsToTempSDKAndShowsTheBoxOnce()
	{
		Start("SteamSDK");
		var first = SDK.Instance;
		Run("steam-quit", "get kills", "focus");
		Assert.NotSame(first, SDK.Instance);
		Assert.Equal("TempSDK", Impl());
		Assert.Same(example.achievements, SDK.Instance.Achievements);
		Assert.Equal(1, Count(LC.T("steam_failed_msg")));

		// The same through focus, before any frame.
		Steamworks.SteamAPI.SteamRunning = true;
		Run("restart");
		first = SDK.Instance;
		Steamworks.SteamAPI.SteamRunning = false;
		example.Command("focus");
		Assert.NotSame(first, SDK.Instance);
		Assert.Equal(2, Count(LC.T("steam_failed_msg")));
	}

	[Fact]
	public void GOGValuesAreReadBackAtStartUntilReset()
	{
		Start("GOGSDK");
		Run("set kills 6", "unlock veteran", "restart");
		Assert.Equal("kills = 6", Run("get kills"));
		Assert.Equal("veteran: unlocked", Run("has veteran"));

		Run("reset", "restart");
		Assert.Equal("kills = 0", Run("get kills"));
		Assert.Equal("veteran: locked", Run("has veteran"));
	}

	[Fact]
	public void OriginKeepsStatsEncryptedAndAchievementsInItsSet()
	{
		File.Delete(OriginStatsFile);
		Start("OriginSDK");
		Run("set kills 4", "unlock veteran");
		// The raw bytes must not show the stat name in plain text.
		Assert.DoesNotContain("kills", Encoding.UTF8.GetString(File.ReadAllBytes(OriginStatsFile)));

		Run("restart");
		Assert.Equal("kills = 4", Run("get kills"));
		Assert.Equal("veteran: unlocked", Run("has veteran"));
	}

	[Fact]
	public void FillOriginIDsMapsOnlyNumberedRows()
	{
		Start("OriginSDK");
		var ids = (System.Collections.Generic.Dictionary<Achievement, string>)typeof(SDK).GetField("originIDs", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(SDK.Instance);
		// Only first_blood and veteran are mapped, in this order.
		Assert.Equal(new[] { "first_blood=ACH_1001", "veteran=ACH_1002" }, ids.Select(p => p.Key.name + "=" + p.Value));
	}

	[Fact]
	public void CSVParserKeepsQuotedCommasQuotesAndLineBreaks()
	{
		// Line breaks inside quotes stay in the line, the blank line is dropped, and quotes are
		// kept as written.
		Assert.Equal(new[] { "a,\"b,\r\nc\"", "d" }, CSVParser.GetLines("a,\"b,\r\nc\"\r\n\r\nd"));
		// Fields are unquoted, doubled quotes become one, and a trailing comma adds an empty last
		// field.
		Assert.Equal(new[] { "1", "x, \"y\"", "" }, CSVParser.GetLine("1,\"x, \"\"y\"\"\","));
	}
}
