/// <summary>
/// The tag of a player's stat; tags with the same name are equal.
/// </summary>
public struct PlayerStatTag
{
	public string name;
}
