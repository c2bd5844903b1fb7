// Stand-in for the Origin client and its servers (Origin.SDK, Origin.Data): achievement progress by id in memory for the process.
using System;
using System.Collections.Generic;
using Origin.Data;

namespace Origin.Data
{
	public enum OriginErrorT
	{
		ORIGIN_SDK_STATUS_OK
	}

	public class AchievementT
	{
		public string Id;
		public string Name;
		public int Progress;
	}

	public class AchievementSetT
	{
		public string Name;
		public List<AchievementT> Achievement = new List<AchievementT>();
	}

	public class AchievementSetsT
	{
		public List<AchievementSetT> AchievementSet = new List<AchievementSetT>();
	}
}

namespace Origin
{
	public class SDK
	{
		public enum OriginInitializeActionT
		{
			INITIALIZE_DIGITAL_ONLINE
		}

		public class StartupInputT
		{
		}

		public class StartupOutputT
		{
		}

		/// <summary>
		/// The name of the game's one achievement set; the example sets it to the scene's achievementSetID.
		/// </summary>
		public static string AchievementSetName;

		private static readonly Dictionary<string, int> progress = new Dictionary<string, int>();
		private readonly Queue<Action> callbacks = new Queue<Action>();

		public ulong DefaultUser { get; private set; }

		public ulong DefaultPersona { get; private set; }

		public OriginErrorT Startup(OriginInitializeActionT action, string securityKey, StartupInputT input, out StartupOutputT output)
		{
			output = new StartupOutputT();
			DefaultUser = DefaultPersona = 1000000001;
			return OriginErrorT.ORIGIN_SDK_STATUS_OK;
		}

		/// <summary>
		/// Queues, for Update, the game's achievement set with the progress of each achievement granted so far.
		/// </summary>
		public OriginErrorT QueryAchievements(ulong user, ulong persona, bool all, List<string> ids, int timeoutMS, Action<AchievementSetsT, OriginErrorT> callback)
		{
			var set = new AchievementSetT { Name = AchievementSetName };
			foreach (var pair in progress)
				set.Achievement.Add(new AchievementT { Id = pair.Key, Name = pair.Key, Progress = pair.Value });
			var sets = new AchievementSetsT();
			sets.AchievementSet.Add(set);
			callbacks.Enqueue(() => callback(sets, OriginErrorT.ORIGIN_SDK_STATUS_OK));
			return OriginErrorT.ORIGIN_SDK_STATUS_OK;
		}

		public OriginErrorT GrantAchievement(ulong user, ulong persona, string id, string code, int progress, int timeoutMS, Action<AchievementT, OriginErrorT> callback)
		{
			SDK.progress[id] = progress;
			var achievement = new AchievementT { Id = id, Name = id, Progress = progress };
			callbacks.Enqueue(() => callback(achievement, OriginErrorT.ORIGIN_SDK_STATUS_OK));
			return OriginErrorT.ORIGIN_SDK_STATUS_OK;
		}

		public void Update()
		{
			while (callbacks.Count > 0)
				callbacks.Dequeue()();
		}

		public void Shutdown()
		{
			callbacks.Clear();
		}
	}
}
