/// <summary>
/// The record Game keeps for each chat user across leaving and rejoining: their name, their gold,
/// and whether they are playing.
/// </summary>
public class Player
{
    public string Username;

    public int Gold;

    public bool Active;
}
