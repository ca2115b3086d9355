/*
 * Drives Program.Main end to end, feeding it chat lines through a redirected console and reading
 * back the printed output, the error list and the game state. Each run works in a fresh temporary
 * directory, so secret.txt exists only when a test writes it. Login is reset first because it is
 * static. LoadScene clears the shared scene, so the TwitchClient found afterwards belongs to the
 * current run.
 */
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

// Runs the start on chat lines; the stand-in's scene is static, so the tests share one class.
public class SceneTests
{
    private const string Secret = "streamer\noauth:token";

    private TwitchClient twitchClient;

    private string Run(string secret, params string[] chat)
    {
        // The new directory means a secret.txt left by an earlier run cannot be read.
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
        if (secret != null) File.WriteAllText("secret.txt", secret);
        Login.Username = Login.Token = "";
        var output = new StringWriter();
        Console.SetOut(output);
        Console.SetIn(new StringReader(string.Join("\n", chat)));
        // Main returns once the StringReader runs out of lines.
        Program.Main();
        twitchClient = GameObject.Scene.Select(o => o.GetComponent<TwitchClient>()).First(c => c != null);
        return output.ToString();
    }

    [Fact]
    public void LoginAnnouncesTheGame()
    {
        // The secret's first line, "streamer", is both the account and the channel named in the
        // announcement.
        Assert.Contains("#streamer streamer: Starting Game...", Run(Secret));
    }

    [Theory]
    [InlineData("streamer", "Invalid Login")]
    [InlineData(null, "Invalid Login.")]
    public void RefusedLoginIsListed(string secret, string error)
    {
        Run(secret, "alice: !join");
        Assert.Equal(new[] { error }, twitchClient.ErrorMessages);
    }

    [Fact]
    public void ErrorListKeepsTheLatestTenUnderItsTitleAndLogsThem()
    {
        // Twelve unknown commands overflow the list. The title stays first and the ten newest
        // follow it, so u0 and u1 are gone and child 1 shows u2.
        var output = Run(Secret, Enumerable.Range(0, 12).Select(i => $"u{i}: !x").ToArray());
        var list = twitchClient.errorTextParent;
        Assert.Equal(11, list.childCount);
        Assert.Equal("Errors", list.GetChild(0).name);
        Assert.Equal("<color=#FF2222>u2: InvalidCommand</color>", list.GetChild(1).GetComponent<TextMeshProUGUI>().text);
        Assert.EndsWith(string.Concat(Enumerable.Range(2, 10).Select(i => $"Error: u{i}: InvalidCommand\n")), output);
    }

    [Theory]
    [InlineData("alice: !join,alice: !join", "alice: AlreadyJoined", "500")]
    [InlineData("alice: !join,alice: !build A1,alice left,alice: !build A2,alice: !join,alice: !leave,alice: !join", "alice: NotJoined", "400")]
    [InlineData("alice: !join,bob: !join,alice: !build A1,bob: !build A1", "bob: LocationTaken, A1", "400 500")]
    [InlineData("alice: !join,bob: !join,alice: !build A1,alice: !upgrade A1,bob: !upgrade A1", "bob: NotYourTower, A1", "250 500")]
    [InlineData("alice: !join,alice: !gamble 501,alice: !gamble 500", "alice: NotEnoughGold", "0|1000")]
    [InlineData("alice: !join,alice: !gift bob 10,bob: !join,alice: !gift bob 10", "alice: NotJoined, bob", "490 510")]
    [InlineData("alice: !join,alice: !dance", "alice: InvalidCommand", "500")]
    public void CommandsFollowTheRules(string chat, string error, string gold)
    {
        Run(Secret, chat.Split(','));
        Assert.Equal(new[] { error }, twitchClient.ErrorMessages);
        // Only active players count, so a player who has left drops out of the gold string.
        Assert.Matches($"^({gold})$", string.Join(" ", twitchClient.Game.ActivePlayers.Select(p => p.Gold)));
    }

    [Fact]
    public void TowersShootInTheirPattern()
    {
        // Bob's gift takes Alice to 600. The build and three upgrades then cost 100 + 3 × 150,
        // which she can just afford.
        Run(Secret, "alice: !join", "bob: !join", "bob: !gift alice 100", "bob: !build B3", "alice: !build A1");
        var tower = twitchClient.Game.buildLocations[0].GetChild(0);
        var shots = new[] { tower.childCount, 0, 0, 0 };
        for (int i = 1; i < 4; i++)
        {
            Program.Chat(twitchClient, "alice: !upgrade A1");
            // Subtracting the sum of the earlier counts leaves only the projectiles added during
            // this one-second Chat call.
            shots[i] = tower.childCount - shots.Sum();
        }
        Assert.Equal(new[] { 1, 32, 8, 3 }, shots);
        // The Monster at (1, 1) is out of range of B3 at (8, 4), so Bob's tower never shoots.
        Assert.Equal(0, twitchClient.Game.buildLocations[5].GetChild(0).childCount);
        // The Line shot has flown three seconds at speed 2; the Cone's sides lie 20 degrees off its aim.
        Assert.Equal(6, Vector2.Distance(tower.GetChild(0).position, tower.position), 3);
        // The first 1 + 32 + 8 = 41 children are earlier shots, so children 41 to 43 are the
        // Cone's.
        var cone = Enumerable.Range(41, 3).Select(i => tower.GetChild(i).GetComponent<Projectile>()).ToArray();
        Assert.Equal(new[] { 45.0, 25, 65 }, cone.Select(p => Math.Round(Math.Atan2(p.Direction.y, p.Direction.x) * 180 / Math.PI, 3)));
        // Speed times the length of Direction is 2, the tower's ProjectileSpeed, so each Cone shot
        // moves at that speed whatever its angle.
        Assert.All(cone, p => Assert.Equal(2, p.Speed * Vector2.Distance(p.Direction, default), 3));
    }
}
