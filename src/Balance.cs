using System;
using System.Collections.Generic;

namespace Balance
{
	/// <summary>
	/// A balance asset of which the game has one; the engine loads it, here the example's scene sets it.
	/// </summary>
	public class SingletonBalanceObject<T> where T : SingletonBalanceObject<T>
	{
		public static T Instance { get; set; }
	}

	public class GameSettings : SingletonBalanceObject<GameSettings>
	{
		public TagSettings tagSettings = new TagSettings();

		public bool DontUnlockByAchievements;

		public WorldGenerationSettings WorldGenerationSettings = new WorldGenerationSettings();
	}

	public class TagSettings
	{
		/// <summary>
		/// Tag names by the type of tag.
		/// </summary>
		public Dictionary<Type, List<string>> tags = new Dictionary<Type, List<string>>();

		/// <summary>
		/// The names of the tags of the given tag's kind.
		/// </summary>
		public List<string> GetTags(object tag)
		{
			return tags[tag.GetType()];
		}
	}

	public class WorldGenerationSettings
	{
		public BaseConfig ArcticBaseConfig = new BaseConfig();
	}

	public class BaseConfig
	{
		public CharactersConfig characters = new CharactersConfig();
	}

	public class CharactersConfig
	{
		public List<CharacterDescription> AllCharacters = new List<CharacterDescription>();
	}

	public class CharacterDescription
	{
		public string name;

		public Achievement UnlockAchievement;
	}
}
