using System.Collections.Generic;

/// <summary>
/// The running game.
/// </summary>
public static class R
{
	public static Game game = new Game();
}

public class Game
{
	public GameEnvironment env = new GameEnvironment();
}

/// <summary>
/// The game's environment: its resources by name.
/// </summary>
public class GameEnvironment
{
	public Dictionary<string, int> resources = new Dictionary<string, int>();
}
