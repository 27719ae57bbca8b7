/*
 * Builds the full scene and checks the lobby flow through clicks and typed fields. Hosting shows a
 * join code and creates the player with the default guns, and joining succeeds only with the
 * hosted code. Weapon choice, starting and stopping the game, the orbiting lobby camera and the
 * guarded weapon RPC are also covered. Host and Play leave the server, client and local player
 * ready, and SecondPlayer adds a remote player through the game manager.
 */
using FishNet.Transporting.UTP;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using GM = SERVER_GameManagementScript;

public class LobbyTests : GameTest
{
    [Fact]
    public void LobbyStart()
    {
        // OptionsHider has to exist straight after the build and be gone after the first frame. No
        // error may be logged while the scene starts.
        string log = Logged(() => { Manager = GameScene.Build(); Assert.NotNull(Find("OptionsHider")); Frames(1); });
        Assert.DoesNotContain("Error", log);
        Assert.Null(Find("OptionsHider"));
        string name = Find("NameField").GetComponent<TMPro.TMP_InputField>().text;
        Assert.Matches("^guest-[0-9]+$", name);
        // The default name's suffix after "guest-" must parse to a number from 0 to 998.
        Assert.InRange(int.Parse(name[6..]), 0, 998);
    }

    [Fact]
    public void HostStartsAndShowsItsCode()
    {
        Scene();
        var host = Find("HostButton").GetComponent<Button>();
        Type("NameField", "alice");
        host.onClick.Invoke();
        Frames(1);
        string code = Text("CodeDisplay");
        Assert.Matches("^[A-Z0-9]{6}$", code);
        Assert.NotNull(Find("CodeDisplayParent"));
        Assert.True(Manager.ServerManager.Started && Manager.ClientManager.Started);
        Assert.Equal("alice", Player.nametag.text);
        var guns = CLIENT_ClientManager.Instance.gunsList;
        Assert.Equal(guns[0].name, Player.weapon0.name);
        Assert.Equal(guns[1].GetType(), Player.weapon1.GetType());
        Assert.Null(Find("HostButton"));
        Assert.Null(Find("JoinButton"));
        // The host button is kept from before it disappeared. A second invoke must not start a
        // second session, so the code stays the same and there is still one player.
        host.onClick.Invoke();
        Frames(1);
        Assert.Equal(code, Text("CodeDisplay"));
        Assert.Single(GM.Instance.N_Players);
    }

    [Fact]
    public void JoinByCode()
    {
        Host();
        string code = Text("CodeDisplay");
        // The hosted code and relay allocation are kept before each Reset, so each fresh scene can
        // join, or fail to join, against them.
        var allocation = Manager.GetComponent<FishyUnityTransport>().RelayServerData.AllocationId;
        foreach (var typed in new[] { code, "unknown", "" })
        {
            EngineHost.Reset();
            Scene();
            Type("CodeField", typed);
            string log = Logged(() => { Click("JoinButton"); Frames(1); });
            Assert.Equal(typed == code, Manager.ClientManager.Started);
            Assert.False(Manager.ServerManager.Started);
            // A successful join hides the join button. A failed join starts nothing, shows the
            // buttons again and logs the unknown-code message.
            Assert.Equal(typed == code, Find("JoinButton") == null); // a failed join brings the buttons back
            Assert.Equal(typed != code, log.Contains("Unknown join code"));
            if (typed == code) Assert.Equal(allocation, Manager.GetComponent<FishyUnityTransport>().RelayServerData.AllocationId);
        }
    }

    [Fact]
    public void CodeDisplayToggle()
    {
        Host();
        Assert.NotNull(Find("CodeObfuscator"));
        Click("ToggleCodeButton");
        Assert.Null(Find("CodeObfuscator"));
        Click("ToggleCodeButton");
        Assert.NotNull(Find("CodeObfuscator"));
    }

    [Fact]
    public void WeaponSelect()
    {
        Scene();
        Assert.Null(Find("WeaponSelect"));
        Type("NameField", "alice");
        Click("HostButton");
        Frames(1);
        var old = Player.weapon0;
        Click("MainShotgun");
        Frames(1);
        // The old weapon object is destroyed when the main weapon is replaced. The offhand stays
        // the second entry of the guns list.
        Assert.True(old == null);
        Assert.Equal(3, Player.weapon0ID.Value);
        Assert.IsType<WEAPON_ShotgunScript>(Player.weapon0);
        Assert.Equal(CLIENT_ClientManager.Instance.gunsList[1].name, Player.weapon1.name);
    }

    [Fact]
    public void StartGame()
    {
        Host();
        var bob = SecondPlayer();
        Player.escr.SetHealth(30);
        bob.escr.SetHealth(40);
        Frames(2);
        // The counter stays at 0 in the lobby. After the game starts it advances by one per frame,
        // reaching 3 after three frames.
        Assert.Equal(0u, Player.localReconciliationTimeForLocalSimulation);
        Tap("o");
        Assert.Equal(GM.GameState.PLAY, GM.Instance.currentGameState.Value);
        // Starting the game restores full health to every player, and only the local player's
        // camera is turned on.
        Assert.Equal(100, Player.escr.health.Value);
        Assert.Equal(100, bob.escr.health.Value);
        Assert.True(Player._camera.gameObject.activeSelf);
        Assert.False(bob._camera.gameObject.activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.Null(Find("Lobby Camera"));
        Frames(3);
        Assert.Equal(3u, Player.localReconciliationTimeForLocalSimulation);
        Manager.ServerManager.Despawn(bob.gameObject); // another player leaving keeps this one's game
        Frames(1);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.True(Player._camera.gameObject.activeSelf);
    }

    [Fact]
    public void LobbyCamera()
    {
        Host();
        Frames(59);
        var cam = Find("Lobby Camera").transform.position;
        // Fifty-nine frames after hosting, the lobby camera sits at angle 0.1 radians on a
        // radius-20 circle at height 8. It keeps moving on the next frame.
        Assert.Equal(20 * Mathf.Cos(0.1f), cam.x, 3);
        Assert.Equal(20 * Mathf.Sin(0.1f), cam.z, 3);
        Assert.Equal(8, cam.y, 3);
        Frames(1);
        Assert.NotEqual(cam.z, Find("Lobby Camera").transform.position.z);
    }

    [Fact]
    public void StopGame()
    {
        Play();
        Assert.Null(Find("WeaponSelect"));
        // Stopping brings back weapon select and the lobby camera, turns off the player camera and
        // frees the cursor.
        GM.Instance.StopGame();
        Frames(1);
        Assert.Equal(GM.GameState.LOBBY, GM.Instance.currentGameState.Value);
        Assert.NotNull(Find("WeaponSelect"));
        Assert.NotNull(Find("Lobby Camera"));
        Assert.False(Player._camera.gameObject.activeSelf);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
    }

    [Fact]
    public void SetWeaponRpc_IgnoresIdsOutsideGunsList()
    {
        Host();
        // Ids -1 and 5 are outside the guns list and slot 2 isn't a weapon slot, so all three
        // calls are ignored and the default ids 0 and 1 stay.
        foreach (int id in new[] { -1, 5 }) Player.setWeapon_RPC(0, id);
        Player.setWeapon_RPC(2, 3);
        Assert.Equal(0, Player.weapon0ID.Value);
        Assert.Equal(1, Player.weapon1ID.Value);
        Player.setWeapon_RPC(0, 4);
        Frames(1);
        Assert.Equal(4, Player.weapon0ID.Value);
        Assert.Equal("Pistol", Player.weapon0.name);
    }
}
