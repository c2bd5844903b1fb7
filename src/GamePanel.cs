using UnityEngine;
using Logger;

/// <summary>
/// The game's main panel; the engine draws its dialogs, here they are written to the log.
/// </summary>
public class GamePanel : MonoBehaviour
{
	/// <summary>
	/// The panel of the scene, or null.
	/// </summary>
	public static GamePanel SceneInstanceSilent { get; private set; }

	/// <summary>
	/// The panel of the scene; logs an error when there is none.
	/// </summary>
	public static GamePanel SceneInstance
	{
		get
		{
			if (SceneInstanceSilent == null)
				Log.e("There is no GamePanel in the scene!");
			return SceneInstanceSilent;
		}
	}

	private void Awake()
	{
		SceneInstanceSilent = this;
	}

	public void ShowDialog(Texture2D icon, Balance.CharacterDescription hero, string text, int x, int y)
	{
		Log.i("{0}: {1}", hero.name, text);
	}
}
