// Stand-in for the Unity engine (UnityEngine): the members this project calls, so its scripts run outside the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public static void Destroy(Object obj)
		{
			obj.OnDestroyObject();
		}

		public static void DestroyImmediate(Object obj)
		{
			obj.OnDestroyObject();
		}

		/// <summary>
		/// No scene is unloaded here, so every object survives a load.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
		}

		internal virtual void OnDestroyObject()
		{
		}
	}

	public class GameObject : Object
	{
		private readonly List<Component> components = new List<Component>();

		public string name;

		private bool active = true;

		public GameObject(string name)
		{
			this.name = name;
		}

		/// <summary>
		/// Awake runs at once on an active object, else when it is activated.
		/// </summary>
		public T AddComponent<T>() where T : Component, new()
		{
			var component = new T();
			component.gameObject = this;
			components.Add(component);
			if (active)
				component.Wake();
			return component;
		}

		public T GetComponent<T>()
		{
			return components.OfType<T>().FirstOrDefault();
		}

		public void SetActive(bool value)
		{
			active = value;
			if (active)
				components.ToList().ForEach(c => c.Wake());
		}

		/// <summary>
		/// Calls the named method on each live component that has it.
		/// </summary>
		public void SendMessage(string methodName, object value = null)
		{
			foreach (var component in components.ToList())
			{
				if (components.Contains(component))
					component.Call(methodName, value);
			}
		}

		internal override void OnDestroyObject()
		{
			components.ToList().ForEach(c => c.OnDestroyObject());
		}

		internal void Detach(Component component)
		{
			components.Remove(component);
		}
	}

	public class Component : Object
	{
		private bool awake;

		public GameObject gameObject { get; internal set; }

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}

		internal void Wake()
		{
			if (awake)
				return;
			awake = true;
			Call("Awake", null);
		}

		internal void Call(string methodName, object value)
		{
			var method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (method != null)
				method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, method.GetParameters().Length == 0 ? null : new[] { value }, null);
		}

		/// <summary>
		/// OnDestroy runs on a component that woke, and the component leaves its object.
		/// </summary>
		internal override void OnDestroyObject()
		{
			gameObject.Detach(this);
			if (awake)
				Call("OnDestroy", null);
			awake = false;
		}
	}

	public class MonoBehaviour : Component
	{
		/// <summary>
		/// Runs the routine through; its waits pass at once.
		/// </summary>
		public void StartCoroutine(IEnumerator routine)
		{
			while (routine.MoveNext())
			{
			}
		}
	}

	public class WaitForSeconds
	{
		public WaitForSeconds(float seconds)
		{
		}
	}

	public class SerializeField : Attribute
	{
	}

	public class Texture2D : Object
	{
	}

	/// <summary>
	/// The player's preferences, kept in memory for the process.
	/// </summary>
	public static class PlayerPrefs
	{
		private static readonly Dictionary<string, int> ints = new Dictionary<string, int>();

		public static int GetInt(string key)
		{
			int value;
			ints.TryGetValue(key, out value);
			return value;
		}

		public static void SetInt(string key, int value)
		{
			ints[key] = value;
		}

		public static void DeleteKey(string key)
		{
			ints.Remove(key);
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogError(object message)
		{
			Console.WriteLine("Error: " + message);
		}
	}

	public static class Application
	{
		/// <summary>
		/// The player's save folder, made on first use.
		/// </summary>
		public static string persistentDataPath
		{
			get { return Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Game")).FullName; }
		}
	}
}
