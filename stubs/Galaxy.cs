// Stand-in for the GOG Galaxy client (Galaxy.Api) for one user, signed in after Init: stats and achievements in memory for the process.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galaxy.Api
{
	/// <summary>
	/// Init signs the user in at once here and ignores its client id and secret; in GOG Galaxy,
	/// Init only starts the SDK, and signing in is a separate asynchronous call.
	/// </summary>
	public class GalaxyID
	{
	}

	public class IError
	{
		private readonly string msg;

		public IError(string msg)
		{
			this.msg = msg;
		}

		public string GetName()
		{
			// This stub always reports the invalid-state kind, whatever went wrong; in Galaxy, the
			// name and type follow the actual error.
			return "InvalidStateError";
		}

		public string GetErrorType()
		{
			return "INVALID_STATE";
		}

		public string GetMsg()
		{
			return msg;
		}
	}

	public abstract class IStatsAndAchievementsStoreListener
	{
		public enum FailureReason
		{
			FAILURE_REASON_CONNECTION_FAILURE
		}

		public abstract void OnUserStatsAndAchievementsStoreSuccess();

		public abstract void OnUserStatsAndAchievementsStoreFailure(FailureReason failureReason);
	}

	public abstract class IUserStatsAndAchievementsRetrieveListener
	{
		public enum FailureReason
		{
			FAILURE_REASON_CONNECTION_FAILURE
		}

		public abstract void OnUserStatsAndAchievementsRetrieveSuccess(GalaxyID userID);

		public abstract void OnUserStatsAndAchievementsRetrieveFailure(GalaxyID userID, FailureReason failureReason);
	}

	public class ListenerRegistrar
	{
		public enum Listener
		{
			GlxListenerUserStatsAndAchievemensStore,
			GlxListenerUserStatsAndAchievemensRetrieve
		}

		internal readonly List<object> listeners = new List<object>();

		/// <summary>
		/// The listener type is ignored here, and every listener is kept in one list; the store and
		/// retrieve calls pick out theirs by class.
		/// </summary>
		public void Register(Listener type, object listener)
		{
			listeners.Add(listener);
		}
	}

	public class IUser
	{
		public bool SignedIn()
		{
			return GalaxyInstance.signedIn;
		}

		public GalaxyID GetGalaxyID()
		{
			return GalaxyInstance.user;
		}
	}

	public class IStats
	{
		private readonly Dictionary<string, int> stats = new Dictionary<string, int>();
		private readonly Dictionary<string, uint> unlockTimes = new Dictionary<string, uint>();

		public int GetStatInt(string name)
		{
			int value;
			stats.TryGetValue(name, out value);
			return value;
		}

		public void SetStatInt(string name, int value)
		{
			stats[name] = value;
		}

		public void GetAchievement(string name, out bool unlocked, out uint unlockTime)
		{
			unlocked = unlockTimes.TryGetValue(name, out unlockTime);
		}

		public void SetAchievement(string name)
		{
			unlockTimes[name] = (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}

		public void ResetStatsAndAchievements()
		{
			stats.Clear();
			unlockTimes.Clear();
		}

		/// <summary>
		/// Queues the store listeners' calls for ProcessData: success when signed in, else failure.
		/// </summary>
		public void StoreStatsAndAchievements()
		{
			var ok = GalaxyInstance.Check();
			foreach (var listener in GalaxyInstance.registrar.listeners.OfType<IStatsAndAchievementsStoreListener>())
				GalaxyInstance.pending.Enqueue(() =>
				{
					if (ok)
						listener.OnUserStatsAndAchievementsStoreSuccess();
					else
						listener.OnUserStatsAndAchievementsStoreFailure(IStatsAndAchievementsStoreListener.FailureReason.FAILURE_REASON_CONNECTION_FAILURE);
				});
		}

		/// <summary>
		/// Queues the retrieve listeners' calls for ProcessData: success when signed in, else failure.
		/// </summary>
		public void RequestUserStatsAndAchievements()
		{
			var ok = GalaxyInstance.Check();
			foreach (var listener in GalaxyInstance.registrar.listeners.OfType<IUserStatsAndAchievementsRetrieveListener>())
				GalaxyInstance.pending.Enqueue(() =>
				{
					if (ok)
						listener.OnUserStatsAndAchievementsRetrieveSuccess(GalaxyInstance.user);
					else
						listener.OnUserStatsAndAchievementsRetrieveFailure(GalaxyInstance.user, IUserStatsAndAchievementsRetrieveListener.FailureReason.FAILURE_REASON_CONNECTION_FAILURE);
				});
		}
	}

	public static class GalaxyInstance
	{
		internal static bool signedIn;
		internal static readonly GalaxyID user = new GalaxyID();
		internal static ListenerRegistrar registrar = new ListenerRegistrar();
		internal static readonly Queue<Action> pending = new Queue<Action>();
		private static readonly IStats stats = new IStats();
		private static IError error;

		public static void Init(string clientID, string clientSecret)
		{
			signedIn = true;
		}

		/// <summary>
		/// The error of the last call that talks to Galaxy, or null.
		/// </summary>
		public static IError GetError()
		{
			return error;
		}

		public static IUser User()
		{
			return new IUser();
		}

		public static ListenerRegistrar ListenerRegistrar()
		{
			return registrar;
		}

		public static IStats Stats()
		{
			return stats;
		}

		public static void ProcessData()
		{
			Check();
			while (pending.Count > 0)
				pending.Dequeue()();
		}

		public static void Shutdown()
		{
			signedIn = false;
			registrar = new ListenerRegistrar();
			pending.Clear();
		}

		internal static bool Check()
		{
			error = signedIn ? null : new IError("Not signed in to Galaxy.");
			return signedIn;
		}
	}
}
