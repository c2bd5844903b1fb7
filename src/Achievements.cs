using System.Collections.Generic;

/// <summary>
/// The game's achievements.
/// </summary>
public class Achievements
{
	public List<Achievement> Achs = new List<Achievement>();
}
