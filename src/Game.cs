/*
 * Holds the players, keyed by username, and the towers, keyed by build location name, and carries
 * out each chat command against them. Every command first resolves an active player through
 * GetActivePlayer, then checks its arguments and gold, and changes state only after all checks
 * pass, so a failed command leaves gold and towers as they were. Failures go through Fail, which
 * passes them to whatever OnError holds. A player who leaves keeps their record and gold.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// The rules behind the chat commands: each returns true, or on failure calls OnError and returns false.
public class Game : MonoBehaviour
{
    public enum Error
    {
        InvalidCommand,
        AlreadyJoined,
        NotJoined,
        InvalidArguments,
        UnknownLocation,
        LocationTaken,
        NotEnoughGold,
        NotYourTower,
        MaxUpgrade
    }

    // A field rather than an event, since TwitchClient both subscribes to it and invokes it.
    public System.Action<Game, string, Error, string> OnError;

    public GameObject towerPrefab;

    // Their names are what players type.
    public Transform[] buildLocations;

    public int StartingGold = 500;

    public int BuildCost = 100;

    public int UpgradeCost = 150;

    private readonly Dictionary<string, Player> players = new Dictionary<string, Player>();

    private readonly Dictionary<string, Tower> towers = new Dictionary<string, Tower>();

    public IEnumerable<Player> ActivePlayers => players.Values.Where(player => player.Active);

    public bool AddPlayer(string username)
    {
        // A known but inactive player is reactivated with their old gold, so join, build A1 (500
        // to 400), leave, join leaves them at 400 rather than back at StartingGold.
        if (!players.TryGetValue(username, out var player))
            players[username] = player = new Player { Username = username, Gold = StartingGold };
        else if (player.Active) return Fail(username, Error.AlreadyJoined, null);
        player.Active = true;
        return true;
    }

    public bool SetPlayerActive(string username, bool active)
    {
        if (!players.TryGetValue(username, out var player)) return Fail(username, Error.NotJoined, null);
        player.Active = active;
        return true;
    }

    public bool Build(string username, List<string> arguments)
    {
        var player = GetActivePlayer(username, arguments, 1);
        if (player == null) return false;
        // The name must match exactly, and only the first location with that name counts.
        var location = buildLocations.FirstOrDefault(l => l.name == arguments[0]);
        if (location == null) return Fail(username, Error.UnknownLocation, arguments[0]);
        // Towers are never removed from this dictionary, so each location can be built on only
        // once.
        if (towers.ContainsKey(location.name)) return Fail(username, Error.LocationTaken, location.name);
        if (player.Gold < BuildCost) return Fail(username, Error.NotEnoughGold, null);
        player.Gold -= BuildCost;
        // Parenting the copy to the location makes the tower that location's first child, which is
        // how the tests find it.
        var tower = Instantiate(towerPrefab, location).GetComponent<Tower>();
        tower.Owner = player;
        tower.Location = location.name;
        towers[location.name] = tower;
        return true;
    }

    public bool Upgrade(string username, List<string> arguments)
    {
        var player = GetActivePlayer(username, arguments, 1);
        if (player == null) return false;
        // An empty location and someone else's tower both give NotYourTower.
        if (!towers.TryGetValue(arguments[0], out var tower) || tower.Owner != player) return Fail(username, Error.NotYourTower, arguments[0]);
        // Each upgrade steps Pattern to the next enum value, and Cone is where the steps stop.
        if (tower.Pattern == Tower.ProjectilePattern.Cone) return Fail(username, Error.MaxUpgrade, null);
        if (player.Gold < UpgradeCost) return Fail(username, Error.NotEnoughGold, null);
        player.Gold -= UpgradeCost;
        tower.Pattern++;
        return true;
    }

    public bool Gamble(string username, List<string> arguments)
    {
        var player = GetActivePlayer(username, arguments, 1);
        if (player == null || !TryGetAmount(player, arguments[0], out int amount)) return false;
        // Range(0, 2) gives 0 or 1, so the stake is won or lost at even odds. For example, 500
        // gold staked in full ends at 1000 or 0.
        player.Gold += Random.Range(0, 2) == 0 ? amount : -amount;
        return true;
    }

    public bool Gift(string username, List<string> arguments)
    {
        var player = GetActivePlayer(username, arguments, 2);
        if (player == null || !TryGetAmount(player, arguments[1], out int amount)) return false;
        // The receiver only has to be known, and may be inactive. When players gift to themselves,
        // the two lines cancel out.
        if (!players.TryGetValue(arguments[0], out var receiver)) return Fail(username, Error.NotJoined, arguments[0]);
        player.Gold -= amount;
        receiver.Gold += amount;
        return true;
    }

    // Null, after OnError, unless the player is active and has the arguments.
    private Player GetActivePlayer(string username, List<string> arguments, int count)
    {
        // An inactive player is reported exactly like an unknown one.
        if (!players.TryGetValue(username, out var player) || !player.Active) Fail(username, Error.NotJoined, null);
        else if (arguments.Count < count) Fail(username, Error.InvalidArguments, null);
        else return player;
        return null;
    }

    private bool TryGetAmount(Player player, string argument, out int amount)
    {
        // Text that isn't an integer, overflows int, or is zero or negative gives InvalidArguments
        // with that text. For example, "-5" parses but then fails the check.
        if (!int.TryParse(argument, out amount) || amount <= 0) return Fail(player.Username, Error.InvalidArguments, argument);
        // Staking or giving exactly all of one's gold is allowed.
        if (amount > player.Gold) return Fail(player.Username, Error.NotEnoughGold, null);
        return true;
    }

    private bool Fail(string username, Error error, string msg)
    {
        // With no subscriber the error goes unreported, but the command still returns false.
        OnError?.Invoke(this, username, error, msg);
        return false;
    }
}
