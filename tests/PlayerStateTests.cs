/*
 * Exercises player and dummy health, respawn, kill credit and the HUD and settings interfaces
 * through the GameTest harness. Each test starts a session with Play, Host or Scene, steps the
 * simulation with Frames, and then reads component state directly. Kills indexes the server's kill
 * list by slot, and SecondPlayer adds bob as the second slot.
 */
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PlayerStateTests : GameTest
{
    static List<int> Kills => SERVER_GameManagementScript.Instance.kills;
    static T Get<T>(string name) => Find(name).GetComponent<T>();

    [Fact]
    public void DamageDeathRespawn()
    {
        Play();
        var bob = SecondPlayer("bob");
        var me = Player.escr;
        Input.SetMouseButton(0, true);
        Frames(2);
        Input.SetMouseButton(0, false);
        // Holding fire for two frames spends exactly one round, so 30 becomes 29.
        Assert.Equal(29, Player.weapon0.currentAmmo);
        // Five frames of invulnerability swallow the first hit, and the same hit lands once they
        // expire.
        me.setIFrames(5);
        me.S_Damage(30, bob.escr);
        Assert.Equal(100, me.health.Value);
        Frames(5);
        me.S_Damage(30, bob.escr);
        Assert.Equal(70, me.health.Value);
        // This hit reaches zero health, so the next frame respawns the player at full health with
        // 60 invulnerability frames, one of them already used, and a refilled magazine.
        me.S_Damage(70, bob.escr);
        Frames(1);
        Assert.Equal(100, me.health.Value);
        Assert.Equal(59, me.S_iframes);
        Assert.Equal(30, Player.weapon0.currentAmmo);
        var p = Player.transform.position;
        // The respawn point is one of three fixed spawn spots.
        Assert.Contains((p.x, p.y, p.z), new[] { (-6f, 2f, -6f), (6f, 2f, -6f), (0f, 2f, -10f) });
        // Bob's slot at index 1 is credited with the kill.
        Assert.Equal(new[] { 0, 1 }, Kills.GetRange(0, 2));
    }

    [Fact]
    public void IFramesAndKillCredit()
    {
        Play();
        var bob = SecondPlayer("bob");
        var me = Player.escr;
        me.S_Damage(50, bob.escr);
        // The self-inflicted 50 finishes the player, yet the kill still goes to bob, the earlier
        // attacker; the following 30 then falls inside the respawn invulnerability.
        me.S_Damage(50, me);
        me.S_Damage(30, bob.escr);
        Assert.Equal(100, me.health.Value);
        Frames(60);
        // A plain self-kill after the invulnerability ends respawns the player but leaves every
        // kill count unchanged.
        me.S_Damage(100, me);
        Assert.Equal(100, me.health.Value);
        Assert.Equal(new[] { 0, 1 }, Kills.GetRange(0, 2));
    }

    [Fact]
    public void HealthBars()
    {
        Play();
        var d = Dummy;
        d.S_Damage(40, Player.escr);
        Frames(30);
        // The main bar drops at once to 60/100, while the follow bar still trails at 0.8 after 30
        // frames.
        Assert.Equal(0.6f, d.healthBar.value, 4);
        Assert.Equal(0.8f, d.healthBarFollow.value, 4);
        Assert.Equal(Color.red, d.healthBarFill.color);
        d.setIFrames(10);
        Frames(1);
        // The fill turns cyan while invulnerability frames remain and is red otherwise.
        Assert.Equal(Color.cyan, d.healthBarFill.color);
        Player.escr.S_Damage(25, d);
        Frames(1);
        Assert.Equal(0.75f, Player.UIhealthBar.value, 4);
    }

    [Fact]
    public void TargetDummy()
    {
        Host();
        var d = Dummy;
        // The dummy moves 0.03 per step along z, so after 99 more steps it reaches 6 + 0.03 × 100
        // = 9, while x and y stay at 1.
        Assert.Equal(6.03f, d.transform.position.z, 4);
        Frames(99);
        Assert.Equal(9f, d.transform.position.z, 4);
        Frames(200);
        Assert.Equal(9.03f, d.transform.position.z, 2);
        Assert.Equal((1f, 1f), (d.transform.position.x, d.transform.position.y));
        d.S_Damage(50, Player.escr);
        Frames(210);
        // Healing waits 200 quiet steps and then adds 1 per step, so 50 + 10 = 60 after 210 steps.
        Assert.Equal(60, d.health.Value);
        d.S_Damage(100, Player.escr);
        Assert.Equal(0, d.health.Value);
        Assert.Equal(100, d.S_iframes);
        Frames(10);
        // Once it is down at 0 with 100 invulnerability frames, the dummy regains 1 per step right
        // away, reaching 10 after 10 steps.
        Assert.Equal(10, d.health.Value, 3);
    }

    [Fact]
    public void DummyHealing_WaitsFor200QuietSteps()
    {
        Host();
        var d = Dummy;
        d.S_Damage(50, Player.escr);
        Frames(150);
        // A new hit restarts the 200-step wait, so health holds at 40 through step 200 and rises
        // on step 201.
        d.S_Damage(10, Player.escr);
        Frames(200);
        Assert.Equal(40, d.health.Value);
        Frames(1);
        Assert.Equal(41, d.health.Value);
        // Healing stops at 100 even though 41 + 70 would pass it.
        Frames(70);
        Assert.Equal(100, d.health.Value);
    }

    [Fact]
    public void Scoreboard()
    {
        Host("alice");
        // Each scoreboard row is "name - kills" followed by a newline, under a KILLS header.
        Assert.Equal("KILLS\nalice - 0\n", Text("Scoreboard"));
        var bob = SecondPlayer("bob");
        Player.escr.S_Damage(100, bob.escr);
        Frames(1);
        Assert.Equal("KILLS\nalice - 0\nbob - 1\n", Text("Scoreboard"));
    }

    [Fact]
    public void DamageIndicator()
    {
        Play();
        var image = Get<Image>("DamageIndicator");
        Player.escr.S_Damage(30, Dummy);
        Frames(1);
        // Alpha starts at damage/100 and falls by a factor of 0.99 each frame: 0.3 × 0.99 = 0.297,
        // then 0.29403, and a further 20 damage gives (0.29403 + 0.2) × 0.99 ≈ 0.48909.
        Assert.Equal(0.297f, image.color.a, 4);
        Frames(1);
        Assert.Equal(0.29403f, image.color.a, 4);
        Player.escr.S_Damage(20, Dummy);
        Frames(1);
        Assert.Equal(0.48909f, image.color.a, 4);
    }

    [Fact]
    public void HitMarker()
    {
        Scene();
        var marker = Get<CLIENT_HitMarkerScript>("HitMarker");
        Assert.Equal(2f, marker.currentPosition);
        // Pressing p moves the marker's current position from 2 to 9.
        Tap("p");
        Assert.Equal(9f, marker.currentPosition);
        Frames(1);
        var m = marker.backwardsHitMarkerTransform;
        Assert.Equal(4, m.Count);
        for (int i = 0; i < 4; i++)
        {
            // Starting at +8.52, the four arms go clockwise from top-right: (+,+), (+,−), (−,−),
            // (−,+).
            Assert.Equal(new Vector3(i < 2 ? 8.52f : -8.52f, i == 1 || i == 2 ? -8.52f : 8.52f, 0), m[i].localPosition);
            Assert.Equal(1f, m[i].GetComponent<Image>().color.a);
        }
        Frames(29);
        // After 30 frames the last arm has closed to (−2, 2) and faded to 0.6 alpha.
        Assert.Equal(new Vector3(-2, 2, 0), m[3].localPosition);
        Assert.Equal(0.6f, m[3].GetComponent<Image>().color.a, 4);
    }

    [Fact]
    public void SettingsMenu()
    {
        Play();
        var menu = CLIENT_ClientManager.Instance.settingsMenu;
        Tap("escape");
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(menu.activeSelf);
        var x = Get<Slider>("XSensSlider");
        Assert.Equal(0.5f, x.value, 4);
        x.value = 0.75f;
        // Slider 0.75 gives the square root of 10, and typing 0.1 into the Y field moves its
        // slider to 0, so both ends map exponentially.
        Assert.Equal("3.1622777", Field("XSensField"));
        Type("YSensField", "0.1");
        Frames(1);
        Assert.Equal(0f, Get<Slider>("YSensSlider").value, 4);
        Tap("escape");
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(menu.activeSelf);
        // Closing the menu relocks the cursor and writes both sensitivities to PlayerPrefs.
        Assert.Equal(3.16228f, PlayerPrefs.GetFloat("xSens"), 4);
        Assert.Equal(0.1f, PlayerPrefs.GetFloat("ySens"), 4);
        PlayerPrefs.SetFloat("globalVolume", 0);
        EngineHost.Reset();
        Play();
        var s = CLIENT_ClientManager.Settings;
        // The saved sensitivities come back after a reset, but the volume still reads 1 even
        // though 0 was written directly to its pref.
        Assert.Equal((3.1622777f, 0.1f, 1f), (s.cv_xSens, s.cv_ySens, s.cv_globalVolume));
        Tap("escape");
        Assert.Equal(0.75f, Get<Slider>("XSensSlider").value, 4);
    }

    static string Field(string name) => Get<TMP_InputField>(name).text;

    [Fact]
    public void CursorRelock()
    {
        Play();
        Cursor.lockState = CursorLockMode.None;
        Input.SetMouseButton(0, true);
        Frames(1);
        // A click relocks an unlocked cursor, except while the settings menu is open.
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Input.SetMouseButton(0, false);
        Tap("escape");
        Input.SetMouseButton(0, true);
        Frames(1);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
    }

    [Fact]
    public void ServerSettings()
    {
        Scene();
        var s = Get<SERVER_settingsScript>("ServerSettings");
        // Reverting settings before hosting logs a refusal, and server variables stay at 0 until
        // Host runs.
        Assert.Contains("Cannot set server variables from non-server!", Logged(s.RevertSettingsToDefault));
        Assert.Equal(0f, s.sv_moveSpeed.Value);
        Type("NameField", "alice");
        Click("HostButton");
        Frames(1);
        Assert.Equal("6\n9\n0.3\n0.98\n0.995\n65\nFalse\n", Logged(s.printSVs));
        Assert.Equal(0.3f, s.sv_maxClientLatency.Value);
    }

    [Fact]
    public void NametagVisibility()
    {
        Play();
        var bob = SecondPlayer("bob");
        bob.transform.position = new Vector3(-6, 1, 8);
        Input.SetMouseMovement(10, 5);
        Frames(1);
        // Bob's nametag and health bar are hidden at the first position and shown at the second.
        Assert.False(bob.nametag.gameObject.activeSelf);
        Assert.False(bob.healthBar.activeSelf);
        bob.transform.position = new Vector3(6, 1, 8);
        Frames(1);
        Assert.True(bob.nametag.gameObject.activeSelf);
        Assert.True(bob.healthBar.activeSelf);
        Assert.Equal(new Vector3(345, 30, 0), bob.nametag.transform.rotation.eulerAngles);
    }

    [Fact]
    public void PlayerRoster()
    {
        Host();
        // Reflection reads the private _players map so the roster can be checked without a public
        // accessor.
        var players = (Dictionary<int, PlayerData>)typeof(NETWORK_PlayerDataManager)
            .GetField("_players", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Get<NETWORK_PlayerDataManager>("GameManager"));
        var entry = Assert.Single(players);
        Assert.Equal(0, entry.Key);
        Manager.ClientManager.StartConnection();
        // Connecting the host's own client reuses the existing entry rather than adding a second
        // one.
        Assert.Same(entry.Value, Assert.Single(players).Value);
        Manager.ClientManager.StopConnection();
        Assert.Empty(players);
    }

    [Fact]
    public void SliderHelper_MapsBothWays()
    {
        CLIENT_SliderHelperScript Row(bool exp, float low, float high)
        {
            var go = new GameObject("Row");
            // The object stays inactive while fields are assigned, so the component only runs its
            // startup logic once the slider and input field are set.
            go.SetActive(false);
            var h = go.AddComponent<CLIENT_SliderHelperScript>();
            (h.isExponential, h.low, h.high) = (exp, low, high);
            h._slider = go.AddComponent<Slider>();
            h._inputField = go.AddComponent<TMP_InputField>();
            h._slider.onValueChanged.AddListener(_ => h.onSliderChange());
            go.SetActive(true);
            return h;
        }
        var lin = Row(false, 0, 100);
        var log = Row(true, 1, 1000);
        lin._slider.value = 0.25f;
        // The exponential row maps t to low × (high/low)^t, so 1/3 gives 1000^(1/3) = 10, and
        // typing 100 maps back to 2/3.
        log._slider.value = 1 / 3f;
        Assert.Equal("25", lin._inputField.text);
        Assert.Equal(10f, log.Value, 3);
        lin._inputField.text = "40";
        log._inputField.text = "100";
        Frames(1);
        Assert.Equal(0.4f, lin._slider.value, 4);
        Assert.Equal(2 / 3f, log._slider.value, 4);
        // Text that does not parse is rejected, and the field reverts to the last valid value.
        lin._inputField.text = "abc";
        Frames(1);
        Assert.Equal("40", lin._inputField.text);
        Assert.Equal(40f, lin.Value);
        lin.setValue(75); // a stored value, loaded as the settings menu opens
        // setValue uses the same mapping in reverse, placing 75 at 0.75 and 10 at 1/3.
        log.setValue(10);
        Assert.Equal(0.75f, lin._slider.value, 4);
        Assert.Equal(1 / 3f, log._slider.value, 4);
    }
}
