using System;
using UnityEngine;
using Logger;

/// <summary>
/// The game's glue to Steam: starts the API, runs its callbacks each frame and shuts it down.
/// </summary>
public class SteamManager : MonoBehaviour
{
	public static uint AppID { get; set; }

	public static bool Initialized { get; private set; }

	private void Awake()
	{
		// Steam reads the app id from this environment variable.
		Environment.SetEnvironmentVariable("SteamAppId", AppID.ToString());
		Initialized = Steamworks.SteamAPI.Init();
		if (!Initialized)
			Log.e("SteamAPI.Init failed for AppID {0}!", AppID);
	}

	private void Update()
	{
		if (Initialized)
			Steamworks.SteamAPI.RunCallbacks();
	}

	private void OnDestroy()
	{
		if (Initialized)
		{
			Steamworks.SteamAPI.Shutdown();
			Initialized = false;
		}
	}
}
