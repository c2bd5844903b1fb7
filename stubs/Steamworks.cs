// Stand-in for Steamworks, the Steam client and its servers, for one user: stats and achievements by name in memory for the process.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
	public enum EResult
	{
		k_EResultOK = 1,
		k_EResultInvalidParam = 8
	}

	public struct AppId_t
	{
		public uint m_AppId;
	}

	public struct CGameID
	{
		public ulong m_GameID;

		public CGameID(AppId_t appId)
		{
			m_GameID = appId.m_AppId;
		}
	}

	public struct CSteamID
	{
		public ulong m_SteamID;

		public override string ToString()
		{
			return m_SteamID.ToString();
		}
	}

	public struct UserStatsReceived_t
	{
		public ulong m_nGameID;
		public EResult m_eResult;
	}

	public struct UserStatsStored_t
	{
		public ulong m_nGameID;
		public EResult m_eResult;
	}

	public struct UserAchievementStored_t
	{
		public ulong m_nGameID;
		public string m_rgchAchievementName;
		public uint m_nCurProgress;
		public uint m_nMaxProgress;
	}

	public class Callback<T>
	{
		private Action<T> func;

		public static Callback<T> Create(Action<T> func)
		{
			var callback = new Callback<T> { func = func };
			SteamAPI.callbacks.Add(callback);
			return callback;
		}

		internal static void Post(T result)
		{
			SteamAPI.results.Enqueue(() => SteamAPI.callbacks.OfType<Callback<T>>().ToList().ForEach(c => c.func(result)));
		}
	}

	public static class SteamAPI
	{
		/// <summary>
		/// Whether the Steam client runs; the example's steam-quit line or a test stops it.
		/// </summary>
		public static bool SteamRunning = true;

		internal static uint appId;
		internal static readonly List<object> callbacks = new List<object>();
		internal static readonly Queue<Action> results = new Queue<Action>();

		/// <summary>
		/// Succeeds when Steam runs and the SteamAppId environment variable gives an app id.
		/// </summary>
		public static bool Init()
		{
			uint.TryParse(Environment.GetEnvironmentVariable("SteamAppId"), out appId);
			return Ready();
		}

		public static bool IsSteamRunning()
		{
			return SteamRunning;
		}

		public static void RunCallbacks()
		{
			while (results.Count > 0)
				results.Dequeue()();
		}

		public static void Shutdown()
		{
			appId = 0;
			callbacks.Clear();
			results.Clear();
		}

		internal static bool Ready()
		{
			return SteamRunning && appId != 0;
		}
	}

	public static class SteamUtils
	{
		public static AppId_t GetAppID()
		{
			return new AppId_t { m_AppId = SteamAPI.appId };
		}
	}

	public static class SteamFriends
	{
		public static string GetPersonaName()
		{
			// This stub gives the operating system's user name; Steam gives the user's Steam
			// persona name.
			return Environment.UserName;
		}
	}

	public static class SteamUser
	{
		public static CSteamID GetSteamID()
		{
			// This stub always gives the same fixed id; Steam gives the id of the signed-in user.
			return new CSteamID { m_SteamID = 76561197960265729 };
		}
	}

	public static class SteamUserStats
	{
		private static readonly Dictionary<string, int> stats = new Dictionary<string, int>();
		private static readonly HashSet<string> achievements = new HashSet<string>();
		private static readonly List<string> unstored = new List<string>();

		public static bool RequestCurrentStats()
		{
			if (!SteamAPI.Ready())
				return false;
			Callback<UserStatsReceived_t>.Post(new UserStatsReceived_t { m_nGameID = SteamAPI.appId, m_eResult = EResult.k_EResultOK });
			return true;
		}

		public static bool StoreStats()
		{
			if (!SteamAPI.Ready())
				return false;
			Callback<UserStatsStored_t>.Post(new UserStatsStored_t { m_nGameID = SteamAPI.appId, m_eResult = EResult.k_EResultOK });
			foreach (var name in unstored)
				Callback<UserAchievementStored_t>.Post(new UserAchievementStored_t { m_nGameID = SteamAPI.appId, m_rgchAchievementName = name });
			unstored.Clear();
			return true;
		}

		/// <summary>
		/// This stub reads 0 for an unknown stat and succeeds whenever Steam is ready; Steam fails
		/// on a stat name it doesn't know or before the current stats have been received.
		/// </summary>
		public static bool GetStat(string name, out int value)
		{
			stats.TryGetValue(name, out value);
			return SteamAPI.Ready();
		}

		public static bool SetStat(string name, int value)
		{
			if (!SteamAPI.Ready())
				return false;
			stats[name] = value;
			return true;
		}

		public static bool GetAchievement(string name, out bool achieved)
		{
			achieved = achievements.Contains(name);
			return SteamAPI.Ready();
		}

		public static bool SetAchievement(string name)
		{
			if (!SteamAPI.Ready())
				return false;
			achievements.Add(name);
			unstored.Add(name);
			return true;
		}

		public static bool ResetAllStats(bool achievementsToo)
		{
			if (!SteamAPI.Ready())
				return false;
			stats.Clear();
			if (achievementsToo)
				achievements.Clear();
			return true;
		}
	}
}
