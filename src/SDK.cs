/*
 * Tracks player stats and achievements through one of several pluggable backends, behind a single
 * persistent singleton component. Each backend keeps a local dictionary cache for fast reads and
 * pushes writes to its platform: Steamworks, the Galaxy API, the Origin SDK, Unity PlayerPrefs, or
 * nowhere for the in-memory fallback. Every stat change re-evaluates the achievement conditions,
 * and a newly granted achievement applies its actions and may schedule hero-unlock dialogs. Unity
 * lifecycle calls (Awake, Update, focus, OnDestroy) are forwarded to the chosen backend, which is
 * replaced by the in-memory fallback whenever its initialisation fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using Logger;
using SimpleJSON;
using FullInspector;
using UniLinq;

/// <summary>
/// Only the first instance survives Awake; it is kept across scene loads and owns the backend
/// chosen in the inspector.
/// </summary>
public class SDK : BaseBehavior
{
	/// <summary>
	/// Serialized backend choice; the field's concrete type decides which nested class runs and
	/// which inspector fields are shown.
	/// </summary>
	[SerializeField]
	private ISDKImplementation impl;

	/// <summary>
	/// True from the moment a delayed hero dialog is scheduled until it is shown; it lengthens the
	/// wait for the next dialog.
	/// </summary>
	private bool unlockedToolTipShown;

	#region SteamSDK
	[SerializeField]
	[InspectorShowIf("ShowSteamAppID")]
	private uint appID;
	#endregion

	#region OriginSDK
	/// <summary>
	/// Path of a CSV file that FillOriginIDs reads to fill originIDs.
	/// </summary>
	[InspectorShowIf("ShowOriginIDs")]
	[SerializeField]
	private string csvOriginIDs;

	/// <summary>
	/// Maps each achievement to its Origin ID; OriginSDK reads it through Instance, so the map must
	/// be filled before any Origin grant or query result arrives.
	/// </summary>
	[InspectorShowIf("ShowOriginIDs")]
	[SerializeField]
	private Dictionary<Achievement, string> originIDs = new Dictionary<Achievement, string>();
	#endregion

	public static SDK Instance { get; private set; }

	/// <summary>
	/// Has a private setter, so it can only be assigned from inside this class, as
	/// CheckSteamRunning does on a replacement component.
	/// </summary>
	public Achievements Achievements { get; private set; }

	/// <summary>
	/// A duplicate is destroyed and returns before touching impl, so only one backend is ever
	/// initialised per process at a time.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		if(Instance == null)
		{
			Instance = this;
			DontDestroyOnLoad(gameObject);
		}
		else
		{
			Destroy(gameObject);
			return;
		}
		
		// With nothing chosen, the in-memory backend is used so that all public calls still work.
		if(impl == null)
		{
			Log.e("Please choose some sdk before start!");
			impl = new TempSDK();
		}

		// A backend whose Init returns false is swapped for TempSDK, whose Init always returns
		// true, so impl is always initialised after Awake.
		var res = impl.Init(this);
		if(!res)
		{
			impl = new TempSDK();
			impl.Init(this);
		}
	}

	/// <summary>
	/// Only the live singleton shuts its backend down and clears Instance; destroyed duplicates
	/// leave both alone.
	/// </summary>
	private void OnDestroy()
	{
		if (Instance == this)
		{
			impl.Destroy();
			Instance = null;
		}
	}

	private void Update()
	{
		impl.Update();
	}

	private void OnApplicationFocus(bool focus)
	{
		impl.Focus();
	}

	#region Stats&Achievements
	/// <summary>
	/// Contract every backend fulfils; Init receives the owning component so a backend can read its
	/// serialized settings and Achievements.
	/// </summary>
	private interface ISDKImplementation
	{
		bool Init(SDK parent);

		void Update();
		void Focus();

		bool GetAchievement(Achievement ach);
		void SetAchievement(Achievement ach);

		int GetStat(PlayerStatTag stat);
		void SetStat(PlayerStatTag stat, int value);

		void UpdateStats();
		void ResetStats();

		void Destroy();
	}

	#region ILocalCache
	/// <summary>
	/// Shared in-memory cache; every backend reads from these dictionaries, so Get calls never wait
	/// on a platform.
	/// </summary>
	abstract class ILocalCache
	{
		[SerializeField]
		protected Dictionary<PlayerStatTag, int> stats;

		[SerializeField]
		private Dictionary<Achievement, bool> Achievements
		{
			get { return achievements; }
		}

		protected Dictionary<Achievement, bool> achievements;

		/// <summary>
		/// Replaces both dictionaries: every stat tag from the game settings starts at 0 and every
		/// achievement starts locked. Duplicate stat tags collapse into one entry, while a
		/// duplicate achievement makes Add throw.
		/// </summary>
		protected void CreateCache(Achievements achs)
		{
			achievements = new Dictionary<Achievement, bool>();
			stats = new Dictionary<PlayerStatTag, int>();

			foreach(var tag in Balance.SingletonBalanceObject<Balance.GameSettings>.Instance.tagSettings.GetTags(new PlayerStatTag()))
			{
				stats[new PlayerStatTag {name = tag}] = 0;
			}

			achs.Achs.ForEach(ach => { achievements.Add(ach, false); });
		}
	}
	#endregion

	#region TempSDK
	/// <summary>
	/// Fallback backend that only keeps values in memory and persists nothing.
	/// </summary>
	class TempSDK : ILocalCache, ISDKImplementation
	{
		public bool Init(SDK parent)
		{
			// When Achievements is still null no cache is built, so getters return false and 0 and
			// setters do nothing.
			if (parent.Achievements != null)
				CreateCache(parent.Achievements);
			return true;
		}

		public void Update()
		{
		}

		public void Focus()
		{
		}

		public bool GetAchievement(Achievement ach)
		{
			// Once a cache exists, an achievement or stat missing from it throws
			// KeyNotFoundException from the dictionary indexer.
			return achievements != null ? achievements[ach] : false;
		}

		public void SetAchievement(Achievement ach)
		{
			if (achievements != null)
				achievements[ach] = true;
		}

		public int GetStat(PlayerStatTag stat)
		{
			return stats != null ? stats[stat] : 0;
		}

		public void SetStat(PlayerStatTag stat, int value)
		{
			if (stats != null)
				stats[stat] = value;
		}

		public void UpdateStats()
		{
		}

		public void ResetStats()
		{
		}

		public void Destroy()
		{
		}
	}
	#endregion

	#region SteamSDK
	/// <summary>
	/// Steam backend: reads come from the cache, while requests that Steam can reject are queued
	/// and retried each frame.
	/// </summary>
	private class SteamSDK : ILocalCache, ISDKImplementation
	{
		private Steamworks.CGameID gameID;
		private Steamworks.Callback<Steamworks.UserStatsReceived_t> userStatsRecieved;
		private Steamworks.Callback<Steamworks.UserStatsStored_t> userStatsStored;
		private Steamworks.Callback<Steamworks.UserAchievementStored_t> userAchievementStored;

		private YesNoMessageBox message;

		/// <summary>
		/// Head command is retried every Update until it returns true; a command that keeps failing
		/// holds back all later ones.
		/// </summary>
		private Queue<Func<bool>> asyncCommands = new Queue<Func<bool>>();
		
		public bool Init(SDK parent)
		{
			CreateCache(parent.Achievements);

			// AppID is assigned first so it is already set when the SteamManager component is
			// added, and Initialized is checked right after.
			SteamManager.AppID = parent.appID;
			parent.gameObject.AddComponent<SteamManager>();
			if (!SteamManager.Initialized)
			{
				Log.e("SteamManager is not initialized!");
				return false;
			}

			gameID = new Steamworks.CGameID(Steamworks.SteamUtils.GetAppID());
			Log.i("AppID: {0}, user: {1}, SteamID: {2}.", (uint)gameID.m_GameID, Steamworks.SteamFriends.GetPersonaName(), Steamworks.SteamUser.GetSteamID());

			// The callback objects are kept in fields so the registrations stay referenced for
			// this object's lifetime.
			userStatsRecieved = Steamworks.Callback<Steamworks.UserStatsReceived_t>.Create(UserStatsRecieved);
			userStatsStored = Steamworks.Callback<Steamworks.UserStatsStored_t>.Create(UserStatsStored);
			userAchievementStored = Steamworks.Callback<Steamworks.UserAchievementStored_t>.Create(UserAchievementStored);

			// The cache keeps its default values until the stats-received callback fills it.
			asyncCommands.Enqueue(Steamworks.SteamUserStats.RequestCurrentStats);
			return true;
		}

		/// <summary>
		/// On the first detection that Steam has stopped, it replaces the whole SDK component with
		/// a fresh one and shows a message box; the message field blocks a repeat until the box is
		/// closed.
		/// </summary>
		private bool CheckSteamRunning()
		{
			if(!Steamworks.SteamAPI.IsSteamRunning() && message == null)
			{
				Log.e("STEAM DISCONNECTED! TempSDK created.");
				GameObject go = SDK.Instance.gameObject;
				var achs = SDK.Instance.Achievements;
				// Removing the SDK destroys it at once, so its OnDestroy clears Instance and the
				// new component's Awake can become the singleton.
				DestroyImmediate(SDK.Instance.GetComponent<SteamManager>());
				DestroyImmediate(SDK.Instance);
				// The new component has no serialized backend, so its Awake falls back to TempSDK;
				// the saved Achievements are then copied across.
				go.AddComponent<SDK>().Achievements = achs;
				message = YesNoMessageBox.Show("steam_failed_msg", "steam_failed_msg_ok", string.Empty, null, _=>
				{
					message = null;
				}, true, true);
				return false;
			}
			return true;
		}

		public void Update()
		{
			if (!CheckSteamRunning())
				return;

			if (!SteamManager.Initialized)
				return;

			// At most one command runs per frame, keeping queued requests in order.
			if(asyncCommands.Any())
			{
				if (asyncCommands.Peek()())
					asyncCommands.Dequeue();
			}
		}

		public void Focus()
		{
			CheckSteamRunning();
		}

		public bool GetAchievement(Achievement ach)
		{
			// because we handle async actions and at start achievements was retrieved
			return achievements[ach];
		}

		public void SetAchievement(Achievement ach)
		{
			// The cache is updated before the Steam check, so GetAchievement reports the unlock
			// even when Steam is gone.
			achievements[ach] = true;
			if (!CheckSteamRunning())
				return;

			// This method queues no StoreStats; the unlock travels to the server with the next
			// StoreStats queued by SetStat, UpdateStats or ResetStats.
			Steamworks.SteamUserStats.SetAchievement(ach.name);
		}

		public int GetStat(PlayerStatTag stat)
		{
			// because we handle async actions and at start stas was retrieved
			return stats[stat];
		}

		public void SetStat(PlayerStatTag stat, int value)
		{
			stats[stat] = value;
			if (!CheckSteamRunning())
				return;

			Steamworks.SteamUserStats.SetStat(stat.name, value);
			// Each SetStat queues its own StoreStats, so several quick changes produce several
			// store requests in a row.
			asyncCommands.Enqueue(Steamworks.SteamUserStats.StoreStats);
		}

		public void UpdateStats()
		{
			if (!CheckSteamRunning())
				return;

			// Writes the whole cache to Steam and then queues one store for all of it.
			foreach (var pair in stats)
			{
				Steamworks.SteamUserStats.SetStat(pair.Key.name, pair.Value);
			}
			asyncCommands.Enqueue(Steamworks.SteamUserStats.StoreStats);
		}

		public void ResetStats()
		{
			// refresh local cache
			CreateCache(SDK.Instance.Achievements);

			if (!CheckSteamRunning())
				return;

			Steamworks.SteamUserStats.ResetAllStats(true);
			asyncCommands.Enqueue(Steamworks.SteamUserStats.StoreStats);
			// Queued after the store, so the reset values are re-read only after they have been
			// sent.
			asyncCommands.Enqueue(Steamworks.SteamUserStats.RequestCurrentStats);
		}

		public void Destroy()
		{
		}

		private void UserStatsRecieved(Steamworks.UserStatsReceived_t userStats)
		{
			if (!CheckSteamRunning())
				return;

			Log.i("UserStatsReceived_t result is {0}!", userStats.m_eResult);

			// Results for another game or with a failed status are ignored, leaving the cache
			// unchanged.
			if (gameID.m_GameID != userStats.m_nGameID || userStats.m_eResult != Steamworks.EResult.k_EResultOK)
				return;

			// Keys are copied to a list so the dictionary can be written while looping.
			var achs = achievements.Keys.ToList();
			foreach (var ach in achs)
			{
				// Rechecked on every item so the loop stops as soon as Steam drops and the
				// component is replaced.
				if (!CheckSteamRunning())
					return;

				bool unlocked = false;
				var success = Steamworks.SteamUserStats.GetAchievement(ach.name, out unlocked);
				if (success)
				{
					achievements[ach] = unlocked;
				}
				else
				{
					// A failed read keeps the cached value for that achievement.
					Log.e("SteamUserStats.GetAchievement failed for Achievement {0}! Is it registered in the Steam Partner site?", ach.name);
				}
			}

			var statsList = stats.Keys.ToList();
			foreach (var stat in statsList)
			{
				if (!CheckSteamRunning())
					return;

				int val = 0;
				var success = Steamworks.SteamUserStats.GetStat(stat.name, out val);
				if (success)
				{
					stats[stat] = val;
				}
				else
				{
					Log.e("SteamUserStats.GetStat failed for Stat {0}! Is it registered in the Steam Partner site?", stat.name);
				}
			}
		}

		private void UserStatsStored(Steamworks.UserStatsStored_t userStats)
		{
			if (!CheckSteamRunning())
				return;

			Log.i("UserStatsStored_t result is {0}!", userStats.m_eResult);

			if (gameID.m_GameID != userStats.m_nGameID)
				return;

			// An invalid-parameter result means some values were rejected; a synthetic successful
			// receive event for this game runs the receive handler to reload the cache from the
			// Steam client.
			if (userStats.m_eResult == Steamworks.EResult.k_EResultInvalidParam)
			{
				Log.e("StoreStats - some failed to validate!");

				var e = new Steamworks.UserStatsReceived_t()
				{
					m_eResult = Steamworks.EResult.k_EResultOK,
					m_nGameID = gameID.m_GameID
				};
				UserStatsRecieved(e);
			}
		}

		private void UserAchievementStored(Steamworks.UserAchievementStored_t userAchievement)
		{
			if (!CheckSteamRunning())
				return;

			if (gameID.m_GameID != userAchievement.m_nGameID)
				return;

			var achievName = userAchievement.m_rgchAchievementName;
			// A maximum progress of 0 marks a full unlock; any other value is a progress
			// notification.
			if (userAchievement.m_nMaxProgress == 0)
				Log.i("Achievement {0} stored!", achievName);
			else
				Log.i("Achievement {0} progress callback, ({1}, {2})", achievName, userAchievement.m_nCurProgress, userAchievement.m_nMaxProgress);
		}
	}
	#endregion

	#region GOGSDK
	/// <summary>
	/// Galaxy backend: every change is written straight through, and Update pumps the API so its
	/// listeners are called.
	/// </summary>
	private class GOGSDK : ILocalCache, ISDKImplementation
	{
		#region Variables
		[SerializeField]
		private string clientID;

		[SerializeField]
		private string clientSecret;

		private StatsAndAchievementsStoreHandler storeHandler;
		private StatsAndAchievemensRetrieveHandler retrieveHandler;
		#endregion

		/// <summary>
		/// Static, so the nested retrieve handler can compare callback user IDs against the
		/// signed-in user.
		/// </summary>
		private static Galaxy.Api.GalaxyID id;

		/// <summary>
		/// Empty string when the API reports no error, otherwise a formatted name, type and
		/// message.
		/// </summary>
		private static string Error
		{
			get
			{
				var error = Galaxy.Api.GalaxyInstance.GetError();
				return error != null ? string.Format("Galaxy error {0} of type: {1}. Message: {2}.", error.GetName(), error.GetErrorType(), error.GetMsg()) : string.Empty;
			}
		}

		public bool Init(SDK parent)
		{
			// Missing credentials return false, so Awake switches to TempSDK.
			if (string.IsNullOrEmpty(clientID) || string.IsNullOrEmpty(clientSecret))
				return false;

			CreateCache(parent.Achievements);

			try
			{
				Galaxy.Api.GalaxyInstance.Init(clientID, clientSecret);
			}
			catch (Exception ex)
			{
				Log.e(ex.Message);
				return false;
			}

			// A signed-out user also returns false.
			if (!Galaxy.Api.GalaxyInstance.User().SignedIn())
			{
				Log.e("GOGSDK is not signed in!");
				return false;
			}

			id = Galaxy.Api.GalaxyInstance.User().GetGalaxyID();

			storeHandler = new StatsAndAchievementsStoreHandler();
			retrieveHandler = new StatsAndAchievemensRetrieveHandler(this);
			// Listeners are registered before the first request so its answer reaches
			// retrieveHandler.
			Galaxy.Api.GalaxyInstance.ListenerRegistrar().Register(Galaxy.Api.ListenerRegistrar.Listener.GlxListenerUserStatsAndAchievemensStore, storeHandler);
			Galaxy.Api.GalaxyInstance.ListenerRegistrar().Register(Galaxy.Api.ListenerRegistrar.Listener.GlxListenerUserStatsAndAchievemensRetrieve, retrieveHandler);
			Galaxy.Api.GalaxyInstance.Stats().RequestUserStatsAndAchievements();
			return true;
		}

		public void Update()
		{
			// Listener callbacks are delivered from here, once per frame.
			Galaxy.Api.GalaxyInstance.ProcessData();

			var error = Error;
			if(!string.IsNullOrEmpty(error))
			{
				Log.e(error);
			}
		}

		public void Focus()
		{

		}

		public bool GetAchievement(Achievement ach)
		{
			return achievements[ach];
		}

		public void SetAchievement(Achievement ach)
		{
			achievements[ach] = true;
			// No store call follows; the unlock is sent on the next SetStat or UpdateStats.
			Galaxy.Api.GalaxyInstance.Stats().SetAchievement(ach.name);
		}

		public int GetStat(PlayerStatTag stat)
		{
			return stats[stat];
		}

		public void SetStat(PlayerStatTag stat, int value)
		{
			stats[stat] = value;
			Galaxy.Api.GalaxyInstance.Stats().SetStatInt(stat.name, value);
			Galaxy.Api.GalaxyInstance.Stats().StoreStatsAndAchievements();
		}

		public void UpdateStats()
		{
			foreach (var pair in stats)
			{
				Galaxy.Api.GalaxyInstance.Stats().SetStatInt(pair.Key.name, pair.Value);
			}
			Galaxy.Api.GalaxyInstance.Stats().StoreStatsAndAchievements();
		}

		public void ResetStats()
		{
			// Cache is zeroed, then the remote reset is followed by a fresh request whose result
			// refills the cache.
			CreateCache(SDK.Instance.Achievements);
			Galaxy.Api.GalaxyInstance.Stats().ResetStatsAndAchievements();
			Galaxy.Api.GalaxyInstance.Stats().RequestUserStatsAndAchievements();
		}

		public void Destroy()
		{
			Galaxy.Api.GalaxyInstance.Shutdown();
		}

		/// <summary>
		/// Overwrites every cached stat and achievement with the server values; the unlock time is
		/// read and discarded.
		/// </summary>
		private void UserStatsRecieved()
		{
			foreach (var stat in stats.Keys.ToList())
			{
				stats[stat] = Galaxy.Api.GalaxyInstance.Stats().GetStatInt(stat.name);
			}

			foreach (var ach in achievements.Keys.ToList())
			{
				bool unlocked = false;
				uint time = 0;
				Galaxy.Api.GalaxyInstance.Stats().GetAchievement(ach.name, out unlocked, out time);
				achievements[ach] = unlocked;
			}
		}

		#region Handlers
		/// <summary>
		/// Logs the outcome of a store; it does not touch the cache.
		/// </summary>
		class StatsAndAchievementsStoreHandler : Galaxy.Api.IStatsAndAchievementsStoreListener
		{

			const string msg = "Galaxy stats and achievements store ";

			public override void OnUserStatsAndAchievementsStoreSuccess()
			{
				Log.i("{0}stored.", msg);
			}

			public override void OnUserStatsAndAchievementsStoreFailure(Galaxy.Api.IStatsAndAchievementsStoreListener.FailureReason failureReason)
			{
				Log.e("{0}failed: {1}. Error: {2}.", msg, failureReason, Error);
			}
		}

		class StatsAndAchievemensRetrieveHandler : Galaxy.Api.IUserStatsAndAchievementsRetrieveListener
		{
			const string msg = "Galaxy stats and achievements retrieve ";
			readonly GOGSDK sdk;

			public StatsAndAchievemensRetrieveHandler(GOGSDK sdk)
			{
				this.sdk = sdk;
			}

			public override void OnUserStatsAndAchievementsRetrieveSuccess(Galaxy.Api.GalaxyID userID)
			{
				// Results for any other user are logged and ignored.
				if (id == userID)
				{
					Log.i("{0}retrieved.", msg);
					sdk.UserStatsRecieved();
				}
				else
				{
					Log.e("ID does not matched!");
				}
			}

			public override void OnUserStatsAndAchievementsRetrieveFailure(Galaxy.Api.GalaxyID userID, Galaxy.Api.IUserStatsAndAchievementsRetrieveListener.FailureReason failureReason)
			{
				if (id == userID)
				{
					Log.e("{0}failed: {1}. Error: {2}.", msg, failureReason, Error);
				}
				else
				{
					Log.e("ID does not matched!");
				}
			}
		}
		#endregion
	}
	#endregion

	#region LocalSDK
	/// <summary>
	/// Offline backend that keeps every value in PlayerPrefs, keyed by the stat or achievement
	/// name.
	/// </summary>
	private class LocalSDK : ILocalCache, ISDKImplementation
	{
		#region Implementation
		public bool Init(SDK parent)
		{
			CreateCache(parent.Achievements);

			foreach(var key in stats.Keys.ToList())
			{
				// PlayerPrefs.GetInt returns 0 for a missing key, so an unsaved stat starts at 0.
				stats[key] = PlayerPrefs.GetInt(key.name);
			}

			foreach(var key in achievements.Keys.ToList())
			{
				// Achievements are stored as 1 for unlocked; a missing key or any other value
				// reads as locked.
				achievements[key] = PlayerPrefs.GetInt(key.name) == 1;
			}

			return true;
		}

		public void Update()
		{

		}

		public void Focus()
		{
			
		}

		public bool GetAchievement(Achievement ach)
		{
			return achievements[ach];
		}

		public void SetAchievement(Achievement ach)
		{
			achievements[ach] = true;
			PlayerPrefs.SetInt(ach.name, 1);
		}

		public int GetStat(PlayerStatTag stat)
		{
			return stats[stat];
		}

		public void SetStat(PlayerStatTag stat, int value)
		{
			stats[stat] = value;
			PlayerPrefs.SetInt(stat.name, value);
		}

		public void UpdateStats()
		{
			stats.ForEach(pair =>
			{
				PlayerPrefs.SetInt(pair.Key.name, pair.Value);
			});
		}

		/// <summary>
		/// Deletes the saved keys, then rebuilds the cache, so reads return 0 and false at once.
		/// </summary>
		public void ResetStats()
		{
			stats.ForEach(pair =>
			{
				PlayerPrefs.DeleteKey(pair.Key.name);
			});

			achievements.ForEach(pair =>
			{
				PlayerPrefs.DeleteKey(pair.Key.name);
			});

			// refresh cache
			CreateCache(SDK.Instance.Achievements);
		}

		public void Destroy()
		{
			
		}

		#endregion

	}
	#endregion

	#region OriginSDK
	/// <summary>
	/// Origin backend: achievements are granted through the Origin SDK, while stats live in a local
	/// file XOR-ed with encryptionKey.
	/// </summary>
	class OriginSDK : ILocalCache, ISDKImplementation
	{
		[SerializeField]
		private int timeoutMS = 15000;

		[SerializeField]
		private string securityKey = "ORIGIN_SECURITY_KEY";

		[SerializeField]
		private string achievementSetID = "ORIGIN_ACHIEVEMENT_SET_ID";

		[SerializeField]
		private string achievementCode = "ORIGIN_ACHIEVEMENT_CODE";

		[SerializeField]
		string OriginStatsFile
		{
			get { return GameSessionControllersAggregator.GetFullSavePath(originStats); }
		}

		[SerializeField]
		private string originStats = "origin_stats.csv";

		[SerializeField]
		private string encryptionKey = "ENCRYPTION_KEY";

		private Origin.SDK originSDK;

		/// <summary>
		/// Read through Instance, not through the parent passed to Init.
		/// </summary>
		Dictionary<Achievement, string> OriginIDs
		{
			get { return Instance.originIDs; }
		}

		public bool Init(SDK parent)
		{
			CreateCache(parent.Achievements);

			try
			{
				// A missing file keeps the zeros; a malformed file throws here and makes Init
				// return false.
				ReadOriginStats();
			}
			catch (Exception ex)
			{
				Log.e(ex.Message);
				return false;
			}

			originSDK = new Origin.SDK();
			var startupInput = new Origin.SDK.StartupInputT();
			var startupOutput = new Origin.SDK.StartupOutputT();
			var error = originSDK.Startup(Origin.SDK.OriginInitializeActionT.INITIALIZE_DIGITAL_ONLINE, securityKey, startupInput, out startupOutput);
			var origin_success = error == Origin.Data.OriginErrorT.ORIGIN_SDK_STATUS_OK;
			if (!origin_success)
			{
				Log.e("OriginSDK initialization failed! {0}", error);
				return origin_success;
			}

			// The query result arrives later through originSDK.Update, and OnAchievementCallback
			// then fills the cache.
			originSDK.QueryAchievements(originSDK.DefaultUser, originSDK.DefaultPersona, true, new List<string>(), timeoutMS, OnAchievementCallback);
			return origin_success;
		}

		public void Update()
		{
			originSDK.Update();
		}

		public void Focus()
		{
		}

		public bool GetAchievement(Achievement ach)
		{
			return achievements[ach];
		}

		public void SetAchievement(Achievement ach)
		{
			achievements[ach] = true;
			SetAchievement(ach, 1);
		}

		public int GetStat(PlayerStatTag stat)
		{
			return stats[stat];
		}

		/// <summary>
		/// The whole stats file is rewritten on every single change.
		/// </summary>
		public void SetStat(PlayerStatTag stat, int value)
		{
			stats[stat] = value;
			WriteOriginStats();
		}

		public void UpdateStats()
		{
		}

		public void ResetStats()
		{
			// refresh cache
			CreateCache(SDK.Instance.Achievements);

			// Clear all achievements
			foreach (var pair in achievements)
			{
				// Sends progress 0 for every achievement; an achievement absent from OriginIDs
				// makes the lookup throw.
				SetAchievement(pair.Key, 0);
			}

			WriteOriginStats();
		}

		public void Destroy()
		{
			// Stats are saved before the SDK shuts down.
			WriteOriginStats();
			originSDK.Shutdown();
		}

		private void SetAchievement(Achievement ach, int progress)
		{
			// The returned status reports only whether the request was issued; the granted result
			// or error is logged later in the callback.
			var error = originSDK.GrantAchievement(originSDK.DefaultUser, originSDK.DefaultPersona, OriginIDs[ach], achievementCode, progress, timeoutMS,
				(achievement, err) =>
			{
				if(achievement != null)
				{
					Log.i("Achievement granted {0}, progress {1}. {2}", achievement.Name, achievement.Progress, err);
				}
				else
				{
					Log.e("Achievement granted {0}", err);
				}
			});

			if (error != Origin.Data.OriginErrorT.ORIGIN_SDK_STATUS_OK)
			{
				Log.e(error);
			}
		}

		private void OnAchievementCallback(Origin.Data.AchievementSetsT achSets, Origin.Data.OriginErrorT error)
		{
			if (error != Origin.Data.OriginErrorT.ORIGIN_SDK_STATUS_OK)
			{
				Log.e(error);
				return;
			}

			foreach (var set in achSets.AchievementSet)
			{
				// only our game set
				if (set.Name != achievementSetID)
					continue;

				foreach (var achT in set.Achievement)
				{
					// Single throws if an Origin ID matches no entry in OriginIDs or matches more
					// than one; the matched achievement is then unlocked when its progress is
					// above 0.
					var id = OriginIDs.Single(pair => pair.Value == achT.Id);
					var entry = achievements.Single(p => p.Key == id.Key);

					achievements[entry.Key] = achT.Progress > 0;
				}
			}
		}

		private void ReadOriginStats()
		{
			if (!File.Exists(OriginStatsFile))
				return;

			var bytes = File.ReadAllBytes(OriginStatsFile);
			var text = Decrypt(bytes, encryptionKey);
			// Lines are split on Environment.NewLine, the same separator AppendLine uses in
			// WriteOriginStats.
			var pairs = text.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries); // platform-specific

			foreach (var s in pairs)
			{
				var pair = s.Split(';');
				var name = pair[0];
				var val = pair[1];
				// Each line must be "name;value" for a known stat name; an unknown name, a missing
				// semicolon or a non-numeric value throws.
				var p = stats.Single(pp=>pp.Key.name==name);
				stats[p.Key] = Convert.ToInt32(val);
			}
		}

		/// <summary>
		/// Writes one "name;value" line per stat; for example stats {a=3, b=1} become "a;3" and
		/// "b;1". Write errors are logged and not rethrown.
		/// </summary>
		private void WriteOriginStats(bool atExit = false)
		{
			StringBuilder sb = new StringBuilder();

			foreach(var pair in stats)
			{
				sb.AppendLine(string.Format("{0};{1}", pair.Key.name, pair.Value));
			}

			try
			{
				File.WriteAllBytes(OriginStatsFile, Encrypt(sb.ToString(), encryptionKey));
			}
			catch (System.Exception ex)
			{	
				Log.e("WriteOriginStats failed because of " + ex.Message);
			}
		}

		byte[] Encrypt(string text, string key)
		{
			return Encoding.Default.GetBytes(EncryptOrDecrypt(text, key));
		}

		string Decrypt(byte[] bytes, string key)
		{
			return EncryptOrDecrypt(Encoding.Default.GetString(bytes), key);
		}

		/// <summary>
		/// XORs each character with the key character at i % key.Length, so applying it twice
		/// restores the text; a 5-character text with a 3-character key uses key positions
		/// 0,1,2,0,1. An empty key makes the modulo throw DivideByZeroException once the text is
		/// non-empty.
		/// </summary>
		string EncryptOrDecrypt(string text, string key)
		{
			var sb = new StringBuilder();
			for (var i = 0; i < text.Length; ++i)
			{
				sb.Append((char)(text[i] ^ key[i % key.Length]));
			}
			return sb.ToString();
		}
	}
	#endregion
	#endregion

	#region SDK Methods

	/// <summary>
	/// Referenced by name in InspectorShowIf to show the platform fields only for the matching
	/// backend.
	/// </summary>
	private bool ShowSteamAppID { get { return impl is SteamSDK; } }
	private bool ShowOriginIDs { get { return impl is OriginSDK; } }

	#region Update cache
	/// <summary>
	/// Inspector button that fills originIDs from the CSV file: rows whose first column contains a
	/// digits/digits pattern such as "12/34" map the achievement named in column 2 to the ID in
	/// column 1, and other rows are skipped.
	/// </summary>
	[InspectorButton]
	[InspectorShowIf("ShowOriginIDs")]
	void FillOriginIDs()
	{
		var regex = new Regex(@"\d+/\d+");

		List<string> lines;
		using (var sr = new StreamReader(csvOriginIDs))
		{
			lines = CSVParser.GetLines(sr.ReadToEnd());
		}
		foreach (var line in lines)
		{
			var items = CSVParser.GetLine(line);
			var tcname = items.FirstOrDefault();

			if(tcname != null && regex.IsMatch(tcname))
			{
				// Single throws if no achievement or more than one has that name.
				var achievement = Achievements.Achs.Single(ach => ach.name == items[2]);
				originIDs[achievement] = items[1];
			}
		}
	}

	/// <summary>
	/// Pushes the cached stats to the backend, then grants any achievements whose conditions now
	/// hold.
	/// </summary>
	[InspectorButton]
	private void UpdateStats()
	{
		if (impl == null) return;

		impl.UpdateStats();

		// also update achievements
		UpdateAchievements();
	}

	[InspectorButton]
	public void ResetStats()
	{
		if (impl == null) return;
		impl.ResetStats();
	}
	#endregion

	/// <summary>
	/// Achievements already unlocked are skipped; for the rest, All is true on an empty condition
	/// list, so an achievement with no conditions is granted on the first check.
	/// </summary>
	private void UpdateAchievements()
	{
		if (impl == null) return;

		foreach (var ach in Achievements.Achs)
		{
			if (GetAchievement(ach)) continue;

			if (ach.Conditions.All(IsConditionCompleted))
			{
				SetAchievement(ach);
			}
		}
	}

	#region Stats&Achievements
	public int GetStat(PlayerStatTag stat)
	{
		return impl != null ? impl.GetStat(stat) : 0;
	}

	/// <summary>
	/// Every stat change re-checks all locked achievements, so one SetStat can grant several at
	/// once.
	/// </summary>
	public void SetStat(PlayerStatTag stat, int value)
	{
		if (impl == null) return;
		impl.SetStat(stat, value);
		UpdateAchievements();
	}


	public bool GetAchievement(Achievement ach)
	{
		return impl != null ? impl.GetAchievement(ach) : false;
	}

	/// <summary>
	/// Nothing here checks whether the achievement is already unlocked; UpdateAchievements does
	/// that before calling.
	/// </summary>
	public void SetAchievement(Achievement ach)
	{
		if (impl == null) return;
		Log.i("Achieved {0}!", ach.name);
		impl.SetAchievement(ach);
		
		foreach (var actions in ach.Actions)
			actions.Apply(R.game.env);

		// Hero unlock dialogs are scheduled only while a game panel exists and the settings do not
		// turn unlocking by achievements off.
		if(GamePanel.SceneInstanceSilent != null && !Balance.GameSettings.Instance.DontUnlockByAchievements)
		{
			var hd = Balance.GameSettings.Instance.WorldGenerationSettings.ArcticBaseConfig.characters.AllCharacters;
			var hs = hd.Where(hero => hero.UnlockAchievement == ach);
			
			foreach (var h in hs)
			{
				// StartCoroutine runs the coroutine until its first yield, so the flag is already
				// true for the next hero in this loop: with two matching heroes the first waits 1
				// s and the second 2.5 s.
				var time = unlockedToolTipShown ? 2.5f : 1f; // this wait because main achivements (1 or 2) could show another panel (unlock helicopter)

				StartCoroutine(dellayShowUnlockedHeroes(h, time));
			}

		}
	}

	/// <summary>
	/// Sets the flag, waits, shows the localised unlock dialog for the hero, then clears the flag.
	/// </summary>
	IEnumerator dellayShowUnlockedHeroes(Balance.CharacterDescription hero, float time)
	{

		unlockedToolTipShown = true;
		yield return new WaitForSeconds(time);
		GamePanel.SceneInstance.ShowDialog(null, hero, LC.T(hero.name + "_unlocked"), 0, 0);
		unlockedToolTipShown = false;
	}

	/// <summary>
	/// Lets the method group be passed to All with this component as the condition's argument.
	/// </summary>
	bool IsConditionCompleted(Achievement.IAchCondition c)
	{
		return c.IsCompleted(this);
	}
	#endregion
	#endregion
}
