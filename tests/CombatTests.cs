/*
 * Drives the hosted game through simulated input and frame steps, then checks movement, mouse
 * look, hand switching, each weapon type, reloads, control-bit packing, hit rules and the shared
 * spread table against exact values. Each test calls Play or StartWith first, since Player, Dummy
 * and the weapon only exist after hosting and pressing O. Helpers sit at the top: All finds live
 * objects of a type, Near compares vectors within 1e-4, and Pull holds the left button for a
 * number of frames.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class CombatTests : GameTest
{
    private static T[] All<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None);
    private static void Near(Vector3 e, Vector3 a) => Assert.True((e - a).magnitude < 1e-4f, $"expected {e}, got {a}");
    /// <summary>
    /// Holding the button for two frames is enough to fire one shot; longer holds fire again only
    /// once the weapon's cooldown allows it.
    /// </summary>
    private static void Pull(int frames = 2)
    {
        Input.SetMouseButton(0, true);
        Frames(frames);
        Input.SetMouseButton(0, false);
    }
    /// <summary>
    /// Clicking the weapon button between hosting and pressing O swaps the main weapon, so the
    /// returned weapon is the chosen type. The five frames let it become active.
    /// </summary>
    private T StartWith<T>(string button) where T : SERVER_WeaponScript
    {
        Host();
        Click(button);
        Tap("o");
        Frames(5);
        return (T)Player.weapon();
    }

    [Fact]
    public void Movement()
    {
        Play();
        Frames(5);
        var p = Player;
        Assert.Equal(1f, p.transform.position.y, 2);
        // The 30-unit yaw turns the player to face +x, which is why w maps to +x, s to -x, a to +z
        // and d to -z in the dirs table.
        Input.SetMouseMovement(30, 0);
        Frames(1);
        Vector3 e = Vector3.zero;
        var dirs = new[] { Vector3.right, Vector3.left, Vector3.forward, Vector3.back };
        for (int i = 0; i < 4; i++)
        {
            string key = "wsad"[i].ToString();
            Input.SetKey(key, true);
            Frames(1);
            Input.SetKey(key, false);
            // Trace: after w, x = 0.12 * 0.98 = 0.1176; after s, x = (0.1176 - 0.12) * 0.98 =
            // -0.002352. Each press adds one step and then applies drag to the running total.
            e = (e + dirs[i] * 0.12f) * 0.98f; // facing +x: moveSpeed/50 added, then ground drag
            Near(e, p.velocity);
        }
        Input.SetKey("w", true);
        Input.SetKey("space", true);
        Frames(1);
        Input.SetKey("space", false);
        // The jump frame sets vertical speed to 9 outright, while the held w still adds the usual
        // ground step on x.
        e = new Vector3((e.x + 0.12f) * 0.98f, 9, e.z * 0.98f);
        Near(e, p.velocity);
        Frames(1);
        Input.SetKey("w", false);
        // Vertical speed drops by 0.3 in one airborne frame, and horizontal drag eases to 0.995
        // while off the ground.
        Near(new Vector3((e.x + 0.12f) * 0.995f, 8.7f, e.z * 0.995f), p.velocity); // gravity, aerial drag
        Assert.True(p.transform.position.y > 1.2f);
        Frames(90);
        Assert.Equal(1f, p.transform.position.y, 2);
        Assert.Equal(0f, p.velocity.y);
        // Placing the player below the map: after nine frames health reads 10, and the tenth frame
        // respawns with 100 health, 60 invulnerability ticks and one of three spawn points.
        p.transform.position = new Vector3(0, -20, 0);
        Frames(9);
        Assert.Equal(10f, p.escr.health.Value);
        Frames(1);
        Assert.Equal(100f, p.escr.health.Value);
        Assert.Equal(60, p.escr.S_iframes);
        Assert.Contains(new[] { new Vector3(-6, 2, -6), new Vector3(6, 2, -6), new Vector3(0, 2, -10) }, s => s == p.transform.position);
        float straight = 0;
        foreach (string keys in new[] { "w", "wd" }) // top speed, straight then diagonal
        {
            foreach (char k in keys) Input.SetKey(k.ToString(), true);
            for (int i = 0; i < 6; i++)
            {
                // Resetting position every 50 frames keeps the player on open ground, so the speed
                // after 300 frames is the steady top speed and not a wall stop.
                p.transform.position = new Vector3(0, 1, 0);
                Frames(50);
            }
            foreach (char k in keys) Input.SetKey(k.ToString(), false);
            float speed = new Vector3(p.velocity.x, 0, p.velocity.z).magnitude;
            if (straight == 0) straight = speed;
            else Assert.Equal(straight, speed, straight * 0.01f);
        }
    }

    [Fact]
    public void MouseLook()
    {
        PlayerPrefs.SetFloat("xSens", 2);
        Play();
        var p = Player;
        // With xSens 2, yaw is 10 * 2 * 3 = 60 and pitch is -5 * 3 = -15. The camera's local x
        // shows -15 as 345 because Unity reports angles in 0 to 360.
        Input.SetMouseMovement(10, 5);
        Frames(1);
        Assert.Equal(new Vector2(-15, 60), p.rotation);
        Assert.Equal(60f, p.transform.eulerAngles.y, 3);
        Assert.Equal(345f, p._camera.localEulerAngles.x, 3);
        // Yaw 60 - 30 * 2 * 3 = -120 is reported as 240. Pitch -15 + 300 = 285 is held at 85.
        Input.SetMouseMovement(-30, -100);
        Frames(1);
        Assert.Equal(new Vector2(85, 240), p.rotation);
        // Pitch -85 - 300 is held at the lower limit of -85.
        Input.SetMouseMovement(0, 100);
        Frames(1);
        Assert.Equal(-85f, p.rotation.x);
    }

    [Fact]
    public void HandSwitch()
    {
        Play();
        var p = Player;
        // Firing first gives weapon0 spread, so the later equality checks prove that the spread is
        // carried across the switch and is not just zero on both weapons.
        Pull(3);
        Frames(1);
        Assert.NotEqual(Vector2.zero, p.weapon0.spread);
        Tap("2");
        Frames(1);
        Assert.True(p.IsOffhanding.Value);
        Assert.Same(p.weapon1, p.weapon());
        Assert.True(p.weapon1.gameObject.activeSelf && !p.weapon0.gameObject.activeSelf);
        Assert.Equal(p.weapon0.spread, p.weapon1.spread);
        // The ammo text follows the active hand. The offhand shows its own count, and 29/30 comes
        // back after switching because weapon0 fired once.
        Assert.Equal("4/4", Text("AmmoText"));
        Frames(10);
        Tap("1");
        Frames(1);
        Assert.False(p.IsOffhanding.Value);
        Assert.True(p.weapon0.gameObject.activeSelf && !p.weapon1.gameObject.activeSelf);
        Assert.Equal(p.weapon1.spread, p.weapon0.spread);
        Assert.Equal("29/30", Text("AmmoText"));
    }

    [Fact]
    public void HitscanGun()
    {
        Play();
        Frames(5);
        var gun = (WEAPON_BasicGun)Player.weapon();
        Input.SetMouseButton(0, true);
        // The second frame of the held button fires one hitscan shot. The log captures the hit
        // sound played on the client.
        string log = Logged(() => Frames(2));
        Assert.Equal(85f, Dummy.health.Value);
        Assert.Single(All<CLIENT_PRJ_Bullet>());
        Assert.Equal(29, gun.currentAmmo);
        Assert.Equal(-0.6f, gun.spreadLerp.x, 4);
        Assert.Equal(1f, CLIENT_HitMarkerScript.Instance.currentOpacity);
        Assert.Contains("sound: hit", log);
        // Ammo stays at 29 for the next four frames and drops on the fifth, so shots of this gun
        // are six frames apart while the button is held.
        Frames(4);
        Assert.Equal(29, gun.currentAmmo);
        Frames(1);
        Assert.Equal(28, gun.currentAmmo);
        Assert.Equal(70f, Dummy.health.Value);
        Input.SetMouseButton(0, false);
        Dummy.pos1 = Dummy.pos2 = new Vector3(-7, 1, 8); // on the -45° line beyond the wall
        // The -15 yaw units face the -45 degree line, and the 40 frames let the spread and
        // cooldown settle before the aimed shot.
        Input.SetMouseMovement(-15, 0);
        Frames(40);
        Pull();
        Assert.Equal(27, gun.currentAmmo);
        Assert.Equal(70f, Dummy.health.Value);
        // The tracer stops at 3.75 on z, short of the dummy at z 8, so the wall blocks both the
        // hit and the drawn line.
        Assert.Equal(3.75f, All<CLIENT_PRJ_Bullet>().Single().lr.GetPosition(1).z, 2);
    }

    [Fact]
    public void BurstGun()
    {
        var w = StartWith<WEAPON_GunAlternateModesScript>("MainBurst");
        Pull();
        Assert.Equal(8, w.burstFireSettings.CurrentBurstFireCount);
        Assert.Equal(24, w.currentAmmo);
        // Enumerable is lazy; ToArray on the next line runs the eleven single frames and records
        // the ammo after each.
        var ammo = Enumerable.Range(0, 11).Select(_ => { Frames(1); return w.currentAmmo; });
        // During the burst one round leaves every four frames: four frames at 23, four at 22, then
        // 21. Afterwards the counter rests at -1.
        Assert.Equal(new[] { 23, 23, 23, 23, 22, 22, 22, 22, 21, 21, 21 }, ammo.ToArray());
        Assert.Equal(-1, w.burstFireSettings.CurrentBurstFireCount);
        Assert.Equal(46f, Dummy.health.Value);
    }

    [Fact]
    public void Shotgun()
    {
        var w = StartWith<WEAPON_ShotgunScript>("MainShotgun");
        Pull();
        var ends = All<CLIENT_PRJ_Bullet>().Select(b => b.lr.GetPosition(1)).ToArray();
        Assert.Equal(8, ends.Length);
        Assert.Equal(8, ends.Distinct().Count());
        Assert.Equal(5, w.currentAmmo);
        // One pull of eight pellets moves the shared spread-table pointer to 17.
        Assert.Equal(17, Player.spreadRandomsPointer);
        Dummy.pos1 = Dummy.pos2 = new Vector3(-15, 1, 0); // out of the cone
        Vector2 offset = Vector2.zero; // summed pellet offsets from the aim, in degrees
        int pellets = 0;
        for (int shot = 0; shot < 5; shot++)
        {
            Frames(40);
            // Zeroing spread and spreadLerp before each shot leaves only the random table to
            // offset the pellets, so their mean should sit on the aim.
            w.spread = w.spreadLerp = Vector2.zero;
            Pull();
            Vector3 from = Player._camera.position;
            foreach (var b in All<CLIENT_PRJ_Bullet>())
            {
                Vector3 d = b.lr.GetPosition(1) - from;
                if (d.magnitude < 49) continue; // stopped by the shooter's own body on the muzzle ray
                d = d.normalized;
                // Converts each pellet direction to (pitch, yaw) in degrees in the same layout as
                // Player.rotation: pitch is -asin(y), yaw is atan2(x, z). It then subtracts the
                // aim.
                offset += new Vector2(-MathF.Asin(d.y), MathF.Atan2(d.x, d.z)) * Mathf.Rad2Deg - Player.rotation;
                pellets++;
            }
        }
        offset /= pellets;
        // Five shots give at most 40 pellets. Requiring more than 30 allows some blocked ones, and
        // a mean under 1.5 degrees per axis shows the pattern is centred.
        Assert.True(pellets > 30 && Mathf.Abs(offset.x) < 1.5f && Mathf.Abs(offset.y) < 1.5f, offset + " over " + pellets);
    }

    [Fact]
    public void GrenadeLauncher()
    {
        var w = StartWith<WEAPON_BasicProjectileWeapon>("MainLauncher");
        var p = Player;
        // Mouse y of -10 gives a pitch of +30, which aims downward, so the grenade lands and
        // explodes within a second.
        Input.SetMouseMovement(0, -10);
        Frames(1);
        Pull();
        var g = All<PROJ_GrenadeLauncher_GrenadeScript>().Single();
        Assert.Equal(3, w.currentAmmo);
        Vector3 at = g.transform.position, v = g.currentVelocity;
        Frames(1);
        // Per frame the grenade moves by velocity/60, and its velocity then loses 0.01 on y.
        Near(at + v / 60, g.transform.position);
        Near(v + new Vector3(0, -0.01f, 0), g.currentVelocity);
        for (int i = 0; i < 60 && All<SERVER_ExplosionScript>().Length == 0; i++) Frames(1);
        Assert.Single(All<SERVER_ExplosionScript>());
        Assert.Empty(All<PROJ_GrenadeLauncher_GrenadeScript>());
        // The shooter stands in the blast: 20 damage and a knockback velocity of magnitude 16.
        Assert.Equal(80f, p.escr.health.Value);
        Assert.Equal(16f, p.explosiveVelocity.magnitude, 3);
        int life = 0;
        while (All<SERVER_ExplosionScript>().Length > 0 && life < 60)
        {
            Frames(1);
            life++;
        }
        // The explosion object lasts exactly 25 frames before it removes itself.
        Assert.Equal(25, life);
        Input.SetMouseMovement(0, 20); // up to the pitch limit
        Frames(41);
        Pull();
        g = All<PROJ_GrenadeLauncher_GrenadeScript>().Single();
        g.gravityScale = 0; // never comes down to hit anything
        // 15 * 240 = 3600. The grenade still exists after 3599 frames and is gone on frame 3600,
        // which gives its lifetime for a grenade that never hits anything.
        Frames(15 * 240 - 1);
        Assert.NotNull(All<PROJ_GrenadeLauncher_GrenadeScript>().SingleOrDefault());
        Frames(1);
        Assert.Empty(All<PROJ_GrenadeLauncher_GrenadeScript>());
    }

    [Fact]
    public void Reload()
    {
        Play();
        Frames(5);
        var w = Player.weapon();
        Pull();
        Frames(1);
        Assert.Equal("29/30", Text("AmmoText"));
        Tap("r");
        // The tap frame plus 16 more leave 45 ticks. In Reload_rules, 12 frames leave 50, so the
        // delay falls by one each frame.
        Frames(16);
        Assert.Equal(45, w.reloadDelayTicks);
        Assert.Equal(270f, Find("AmmoIcon").GetComponent<UnityEngine.UI.Image>().rectTransform.localEulerAngles.z, 2);
        // The magazine shows its old count until the last tick. The refill lands on the frame the
        // delay reaches 0.
        Frames(44);
        Assert.Equal("29/30", Text("AmmoText"));
        Frames(1);
        Assert.Equal(0, w.reloadDelayTicks);
        Assert.Equal("30/30", Text("AmmoText"));
        Input.SetMouseButton(0, true);
        // The loop stops as soon as ammo hits 0, with a 200-frame cap. One more frame is needed
        // before the automatic reload sets its 60-tick delay.
        for (int i = 0; i < 200 && w.currentAmmo > 0; i++) Frames(1);
        Frames(1);
        Assert.Equal(60, w.reloadDelayTicks);
        Assert.Equal("0/30", Text("AmmoText"));
    }

    [Fact]
    public void ControlBits_keep_input_order()
    {
        Play();
        var p = Player;
        Input.SetKey("w", true);
        Input.SetKey("space", true);
        Frames(1);
        // w sets bit 0 and space sets bit 4, so the packed value is 1 + 16 = 17.
        Assert.Equal(17u, p.controls);
        var send = typeof(PLAYER_PlayerScript).GetMethod("SendControls", BindingFlags.NonPublic | BindingFlags.Instance);
        var read = typeof(PLAYER_PlayerScript).Assembly.GetType("Helpers").GetMethod("DeserializeUint");
        var bits = new bool[32];
        bits[0] = bits[4] = bits[10] = bits[31] = true;
        // Array index i becomes bit i: 0x80000000 + 0x400 + 0x10 + 0x1 = 0x80000411.
        // DeserializeUint must turn it back into the same array.
        send.Invoke(p, new object[] { bits });
        Assert.Equal(0x80000411u, p.controls);
        Assert.Equal(bits, (bool[])read.Invoke(null, new object[] { p.controls }));
    }

    [Fact]
    public void Reload_rules()
    {
        Play();
        Frames(5);
        var w = Player.weapon();
        // Pressing R on a full magazine starts no reload.
        Tap("r");
        Frames(1);
        Assert.Equal(0, w.reloadDelayTicks);
        Pull();
        Tap("r");
        Frames(11);
        Assert.Equal(50, w.reloadDelayTicks);
        // A second R during a reload does not restart it: 50 falls to 48 over the tap frame and
        // one more.
        Tap("r");
        Frames(1);
        Assert.Equal(48, w.reloadDelayTicks);
        // Holding fire during the reload fires nothing (ammo stays 29), and the delay keeps
        // counting, 48 - 10 = 38.
        Pull(10);
        Assert.Equal(29, w.currentAmmo);
        Assert.Equal(38, w.reloadDelayTicks);
        Player.forcedReload();
        Frames(1);
        Assert.Equal(0, w.reloadDelayTicks);
    }

    [Fact]
    public void Burst_countdown_rules()
    {
        var w = StartWith<WEAPON_GunAlternateModesScript>("MainBurst");
        var b = w.burstFireSettings;
        // FireGun is called directly, so no button timing is involved.
        w.FireGun();
        Assert.Equal(8, b.CurrentBurstFireCount);
        Frames(5);
        // A call five frames in leaves the count at 8 - 5 = 3 instead of restarting, so the count
        // falls one per frame and a running burst can't be retriggered.
        w.FireGun();
        Assert.Equal(3, b.CurrentBurstFireCount);
        Frames(15);
        w.FireGun();
        Assert.Equal(8, b.CurrentBurstFireCount);
        Frames(9);
        Assert.Equal(18, w.currentAmmo);
        // With the burst settings disabled, FireGun fires a single round (18 to 17), and the
        // counter stays at -1.
        b.enabled = false;
        Frames(20);
        w.FireGun();
        Frames(10);
        Assert.Equal(17, w.currentAmmo);
        Assert.Equal(-1, b.CurrentBurstFireCount);
    }

    [Fact]
    public void Hit_rules()
    {
        Play();
        Frames(5);
        var p = Player;
        // A slight downward aim still hits the dummy, for 10 damage here.
        Input.SetMouseMovement(0, -2);
        Frames(1);
        Pull();
        Assert.Equal(90f, Dummy.health.Value);
        // Pitch is pushed to its downward limit, so the ray points at the shooter's own feet. The
        // shot is spent (ammo 28), yet neither the shooter nor the dummy loses health.
        Input.SetMouseMovement(0, -30);
        Frames(10);
        Pull();
        Assert.Equal(28, p.weapon().currentAmmo);
        Assert.Equal(100f, p.escr.health.Value);
        Assert.Equal(90f, Dummy.health.Value);
    }

    [Fact]
    public void SpreadTable_is_shared_and_wraps()
    {
        Play();
        // Consuming one value from Unity's random generator before the second player joins shows
        // that the table is shared and not drawn again per player.
        UnityEngine.Random.Range(0f, 1f);
        var second = SecondPlayer();
        Frames(1);
        var a = Player.spreadRandoms;
        Assert.Equal(256, a.Count);
        Assert.Equal(a, second.spreadRandoms);
        Assert.All(a, v => Assert.InRange(v, -1f, 1f));
        // Reading at index 255 returns the last entry and wraps the pointer to 0, and the next
        // read takes entry 0.
        Player.spreadRandomsPointer = 255;
        Assert.Equal(a[255], Player.GetSpreadRand());
        Assert.Equal(0, Player.spreadRandomsPointer);
        Assert.Equal(a[0], Player.GetSpreadRand());
        Assert.Equal(1, Player.spreadRandomsPointer);
    }
}
