using System.Collections.Generic;

/// <summary>
/// An achievement: unlocked when all its conditions hold, it applies its reward actions.
/// </summary>
public class Achievement
{
	public interface IAchCondition
	{
		bool IsCompleted(SDK sdk);
	}

	public interface IAchAction
	{
		void Apply(GameEnvironment env);
	}

	/// <summary>
	/// Holds when a stat is at or above a value.
	/// </summary>
	public class StatCondition : IAchCondition
	{
		public PlayerStatTag stat;
		public int value;

		public bool IsCompleted(SDK sdk)
		{
			return sdk.GetStat(stat) >= value;
		}
	}

	/// <summary>
	/// Adds an amount of a named resource to the environment.
	/// </summary>
	public class AddResourceAction : IAchAction
	{
		public string resource;
		public int amount;

		public void Apply(GameEnvironment env)
		{
			int value;
			env.resources.TryGetValue(resource, out value);
			env.resources[resource] = value + amount;
		}
	}

	public string name;

	public List<IAchCondition> Conditions = new List<IAchCondition>();

	public List<IAchAction> Actions = new List<IAchAction>();
}
