/// <summary>
/// Lowercase chat command names, matched against the lowercased text of each incoming chat command.
/// </summary>
public static class Commands
{
    public const string Join = "join";
    public const string Leave = "leave";
    public const string Build = "build";
    public const string Upgrade = "upgrade";
    public const string Gamble = "gamble";
    public const string Gift = "gift";
}
