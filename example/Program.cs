// The start: does Unity's part, the scene and the frame loop, and no more.
using System;
using System.Linq;
using TMPro;
using UnityEngine;

public static class Program
{
    // Builds the scene that the scripts expect and returns its TwitchClient.
    public static TwitchClient LoadScene()
    {
        var projectile = new GameObject("Projectile");
        projectile.AddComponent<Projectile>();
        var tower = new GameObject("Tower").AddComponent<Tower>();
        tower.projectilePrefab = projectile;
        tower.ProjectileSpeed = 2f;
        tower.ShootFrequency = 1f;
        tower.Radius = 3f;
        var errorText = new GameObject("ErrorText");
        errorText.AddComponent<TextMeshProUGUI>();
        // The prefabs above are assets, not part of the scene; this also drops an earlier scene.
        GameObject.Scene.Clear();

        var game = new GameObject("Game").AddComponent<Game>();
        game.towerPrefab = tower.gameObject;
        game.buildLocations = new[] { "A1", "A2", "A3", "B1", "B2", "B3" }.Select(name => new GameObject(name).transform).ToArray();
        for (int i = 0; i < 6; i++) game.buildLocations[i].position = new Vector3(4 * (i % 3), 4 * (i / 3), 0);
        // Within a tower's Radius of A1 only.
        var monster = new GameObject("Monster") { tag = "Monster", layer = 6 };
        monster.AddComponent<Collider2D>();
        monster.transform.position = new Vector3(1, 1, 0);

        var twitchClient = new GameObject("TwitchClient").AddComponent<TwitchClient>();
        twitchClient.Game = game;
        twitchClient.errorTextPrefab = errorText;
        twitchClient.errorTextParent = new GameObject("ErrorList").transform;
        new GameObject("Errors").transform.SetParent(twitchClient.errorTextParent);
        return twitchClient;
    }

    // Hands on a line of chat and runs one second of frames; counting projectiles stands for drawing.
    public static void Chat(TwitchClient twitchClient, string line)
    {
        twitchClient.client?.Receive(line);
        for (int i = 0; i < 4; i++) GameObject.RunFrame(0.25f);
        int projectiles = GameObject.Scene.Count(o => o.GetComponent<Projectile>() != null);
        if (projectiles > 0) Console.WriteLine($"Projectiles: {projectiles}");
    }

    public static void Main()
    {
        var twitchClient = LoadScene();
        GameObject.RunFrame(0.25f);
        string line;
        while ((line = Console.ReadLine()) != null) Chat(twitchClient, line);
    }
}
