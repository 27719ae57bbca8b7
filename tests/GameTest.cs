using System;
using System.Globalization;
using System.IO;
using FishNet.Managing;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine stand-in is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// Starts each test from a clean engine with PlayerPrefs in a temporary folder; Scene() builds the example's scene.
public abstract class GameTest : IDisposable
{
    private readonly string prefs = Path.Combine(Path.GetTempPath(), "fps-tests-" + Guid.NewGuid().ToString("N"));
    protected NetworkManager Manager;

    protected GameTest()
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        EngineHost.Reset();
        PlayerPrefs.Folder = prefs;
    }

    public void Dispose()
    {
        EngineHost.Reset();
        if (Directory.Exists(prefs)) Directory.Delete(prefs, true);
    }

    protected void Scene()
    {
        Manager = GameScene.Build();
        Frames(1);
    }

    /// Hosts as a player would: types the name, clicks HostButton, waits a frame.
    protected void Host(string name = "alice")
    {
        Scene();
        Type("NameField", name);
        Click("HostButton");
        Frames(1);
    }

    /// Hosts, then presses O to start the game.
    protected void Play(string name = "alice")
    {
        Host(name);
        Tap("o");
        Frames(1);
    }

    protected static void Frames(int count)
    {
        for (int i = 0; i < count; i++) EngineHost.RunFrame();
    }

    protected static void Tap(string key)
    {
        Input.SetKey(key, true);
        Frames(1);
        Input.SetKey(key, false);
    }

    /// What act writes to the console (debug lines, sounds).
    protected static string Logged(Action act)
    {
        var old = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { act(); } finally { Console.SetOut(old); }
        return log.ToString();
    }

    protected static GameObject Find(string name) => GameScene.Find(name);
    protected static void Click(string name) => Find(name).GetComponent<Button>().onClick.Invoke();
    protected static void Type(string name, string text) => Find(name).GetComponent<TMP_InputField>().text = text;
    protected static string Text(string name) => Find(name).GetComponent<TextMeshProUGUI>().text;
    protected static PLAYER_PlayerScript Player => CLIENT_ClientManager.Instance.pls;
    protected static SERVER_TargetDummyScript Dummy => UnityEngine.Object.FindObjectsByType<SERVER_TargetDummyScript>(FindObjectsSortMode.None)[0];

    /// A second player, joined as a remote client would: the host's game manager runs onClientJoin for its connection.
    protected static PLAYER_PlayerScript SecondPlayer(string name = "bob")
    {
        SERVER_GameManagementScript.Instance.onClientJoin(new FishNet.Connection.NetworkConnection(1));
        var second = SERVER_GameManagementScript.Instance.N_Players[^1];
        second.Name.Value = name;
        return second;
    }
}
