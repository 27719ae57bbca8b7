// The engine's part: builds the game's scene in code from the classes of src/, as the engine would load it.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FishNet.Managing;
using FishNet.Transporting.Multipass;
using FishNet.Transporting.Tugboat;
using FishNet.Transporting.UTP;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Every scene object is created inactive here and has its fields wired before any component wakes.
/// </summary>
public static class GameScene
{
    /// <summary>
    /// These are layer numbers given to GameObject.layer below, and the masks are built from them,
    /// so changing one here changes every mask that includes it.
    /// </summary>
    public const int Ground = 6, Hitbox = 7, Projectile = 8, PlayerLayer = 9;
    /// <summary>
    /// DefaultMask is the bit of layer 0. With these layers, GroundMask is 1 &lt;&lt; 6 = 64 and
    /// HitboxMask is 1 &lt;&lt; 7 = 128, so DefaultMask | GroundMask is 65 and all three together
    /// are 193. Projectile and PlayerLayer get no mask, so no mask built in this class takes
    /// grenades or players.
    /// </summary>
    private const int DefaultMask = 1, GroundMask = 1 << Ground, HitboxMask = 1 << Hitbox;

    /// <summary>
    /// Root fills this only for roots created active. Build clears it first, so a second Build
    /// activates only the objects it made itself.
    /// </summary>
    private static readonly List<GameObject> roots = new List<GameObject>(); // the roots that start active

    /// Builds every object with its fields set, then wakes the roots that start active, as a scene load does.
    public static NetworkManager Build()
    {
        roots.Clear();
        // NetworkManager is the first root, so it is the first one activated at the end of Build.
        // Its Awake sets InstanceFinder.NetworkManager before any other component wakes.
        var network = Root("NetworkManager");
        var manager = network.AddComponent<NetworkManager>();
        // The transports share the manager's object because TransportManager.GetTransport finds
        // them with GetComponent on that object.
        network.AddComponent<Tugboat>();
        network.AddComponent<FishyUnityTransport>();
        network.AddComponent<Multipass>();
        network.AddComponent<NETWORK_networkManagerScript>();

        var lobbyCamera = Root("Lobby Camera", 0, 8, -20);
        // The MainCamera tag is what Camera.main looks for.
        lobbyCamera.tag = "MainCamera";
        lobbyCamera.AddComponent<Camera>();

        var map = Root("Map").AddComponent<SERVER_MapScript>();
        // The three spawn points sit one unit above the ground's top face.
        map.respawns_FFA = new List<Transform>
        {
            Child("SpawnA", map.gameObject, -6, 1, -6).transform,
            Child("SpawnB", map.gameObject, 6, 1, -6).transform,
            Child("SpawnC", map.gameObject, 0, 1, -10).transform,
        };
        // The ground is centred at y -0.5 with height 1, so its top face is at y 0. Its Ground
        // layer is in every mask built here.
        Child("Ground", map.gameObject, 0, -0.5f, 0, Ground).AddComponent<BoxCollider>().size = new Vector3(40, 1, 40);
        // The wall stays on layer 0, which DefaultMask covers. Centred at y 1.5 and 3 tall, it
        // spans y 0 to 3 and so stands on the ground.
        Child("Wall", map.gameObject, -4, 1.5f, 4).AddComponent<BoxCollider>().size = new Vector3(4, 3, 0.5f);

        var settings = Root("ServerSettings").AddComponent<SERVER_settingsScript>();
        settings.defaultMoveSpeed = 6;
        settings.defaultJumpForce = 9;
        settings.defaultGravityMult = 0.3f;
        settings.defaultGroundDrag = 0.98f;
        settings.defaultAerialDrag = 0.995f;
        // This is 65, layers 0 and 6: the ground and the wall are in this mask, hitboxes are not.
        settings.defaultGroundedLayers = DefaultMask | GroundMask;
        settings.defaultSafeAccuracy = false;
        settings.defaultMaxClientLatency = 0.3f;

        var gameManagerObject = Root("GameManager");
        var gameManager = gameManagerObject.AddComponent<SERVER_GameManagementScript>();
        gameManagerObject.AddComponent<NETWORK_PlayerDataManager>();
        gameManager.lobby_cameraRotateSpeed = 0.1f;
        gameManager.lobby_cameraDistance = 20;

        var clientObject = Root("ClientManager");
        var clientSettings = clientObject.AddComponent<CLIENT_ClientSettingsScript>();
        var client = clientObject.AddComponent<CLIENT_ClientManager>();
        // This is 193, layers 0, 6 and 7, the only mask here that also takes hitboxes.
        client.universalMask = DefaultMask | GroundMask | HitboxMask;

        var hud = Root("HUD");
        gameManager.scoreboard = Child("Scoreboard", hud).AddComponent<TextMeshProUGUI>();
        var ammo = Child("AmmoDisplay", hud).AddComponent<CLIENT_AmmoDisplayScript>();
        // Set writes through reflection, so it also reaches private fields.
        Set(ammo, "text", Child("AmmoText", ammo.gameObject).AddComponent<TextMeshProUGUI>());
        Set(ammo, "image", Child("AmmoIcon", ammo.gameObject).AddComponent<Image>());
        var hitMarker = Child("HitMarker", hud).AddComponent<CLIENT_HitMarkerScript>();
        hitMarker.maximumPosition = 16;
        hitMarker.backwardsHitMarkerTransform.Add(Child("Marker", hitMarker.gameObject).AddComponent<Image>().transform);
        client.currentDamageIndicatorImage = Child("DamageIndicator", hud).AddComponent<Image>();
        // An alpha of 0 keeps the indicator out of Program.Screen, which lists only images with
        // alpha above 0, until something raises it.
        client.currentDamageIndicatorImage.color = new Color(1, 0, 0, 0);

        var weaponSelect = Root("WeaponSelect");
        client.weaponSelectScreen = weaponSelect;
        // The names are in the same order as gunsList below, so a button's ID and the gun at that
        // index of gunsList share a name.
        string[] weaponNames = { "Rifle", "Launcher", "Burst", "Shotgun", "Pistol" };
        // This makes ten buttons: slot 0 gives names such as MainRifle and slot 1 names such as
        // OffRifle. OffShotgun, for example, gets slot 1 and ID 3.
        for (int slot = 0; slot < 2; slot++)
            for (int id = 0; id < weaponNames.Length; id++)
            {
                var button = Child((slot == 0 ? "Main" : "Off") + weaponNames[id], weaponSelect);
                var selection = button.AddComponent<CLIENT_WeaponSelectionScript>();
                selection.slot = slot;
                selection.ID = id;
                button.AddComponent<Button>().onClick.AddListener(selection.whenClicked);
            }

        // The menu is left out of roots, so Build never activates it. Its rows stay asleep and
        // Find cannot see them until something activates the menu.
        var settingsMenu = Root("SettingsMenu", active: false);
        client.settingsMenu = settingsMenu;
        clientSettings.ss_xSens = SettingRow(settingsMenu, "XSens", "xSens");
        clientSettings.ss_ySens = SettingRow(settingsMenu, "YSens", "ySens");
        clientSettings.ss_globalVolume = SettingRow(settingsMenu, "Volume", "globalVolume");

        var lobby = Root("LobbyUI").AddComponent<networkButtonScript>();
        lobby._networkManager = manager;
        Set(lobby, "onlineHostButton", Child("HostButton", lobby.gameObject).AddComponent<Button>());
        Set(lobby, "onlineClientButton", Child("JoinButton", lobby.gameObject).AddComponent<Button>());
        Set(lobby, "nameField", Child("NameField", lobby.gameObject).AddComponent<TMP_InputField>());
        Set(lobby, "codeField", Child("CodeField", lobby.gameObject).AddComponent<TMP_InputField>());
        var optionsHider = Root("OptionsHider");
        optionsHider.AddComponent<TextMeshProUGUI>().text = "Signing in…";
        Set(lobby, "optionsHider", optionsHider);
        // This starts inactive and Build never activates it, so the code display and its button
        // stay hidden from Find.
        var codeDisplayParent = Root("CodeDisplayParent", active: false);
        Set(lobby, "codeDisplayParent", codeDisplayParent);
        Set(lobby, "codeDisplay", Child("CodeDisplay", codeDisplayParent).AddComponent<TextMeshProUGUI>());
        var obfuscator = Child("CodeObfuscator", codeDisplayParent);
        // The image is opaque black, so Program.Screen lists it whenever its parent is active.
        obfuscator.AddComponent<Image>().color = new Color(0, 0, 0, 1);
        Set(lobby, "codeObfuscator", obfuscator);
        Set(lobby, "toggleCodeDisplay", Child("ToggleCodeButton", codeDisplayParent).AddComponent<Button>());

        // Build never activates this root, so the templates under it stay inactive, none of their
        // components wake, and Find cannot return them.
        var prefabs = Root("Prefabs", active: false);
        var tracer = Child("Tracer", prefabs).AddComponent<CLIENT_PRJ_Bullet>();
        tracer.lr = tracer.gameObject.AddComponent<LineRenderer>();
        tracer.life = 0.5f;
        // The templates are built in dependency order: the explosion before the grenade that holds
        // it, and the grenade before the launcher that takes it as projectilePrefab.
        var explosion = Explosion(prefabs);
        var grenade = Grenade(prefabs, explosion);
        client.gunsList = new List<SERVER_WeaponScript>
        {
            Rifle(prefabs, tracer.gameObject), Launcher(prefabs, grenade), Burst(prefabs, tracer.gameObject),
            Shotgun(prefabs, tracer.gameObject), Pistol(prefabs, tracer.gameObject),
        };
        gameManager.spawnOnServerStart.Add(Dummy(prefabs));
        gameManager.spawnOnClientStart.Add(Player(prefabs));

        // Activation comes last and follows creation order, so every Awake and OnEnable finds its
        // fields already filled. Roots made with active false are skipped.
        foreach (var root in roots) root.SetActive(true);
        return manager;
    }

    /// The active object named name, or null.
    public static GameObject Find(string name) =>
        Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Select(t => t.gameObject).FirstOrDefault(g => g.name == name);

    /// <summary>
    /// Each root is created inactive, so the components added to it do not wake yet. Only roots
    /// with active true are queued in roots.
    /// </summary>
    private static GameObject Root(string name, float x = 0, float y = 0, float z = 0, bool active = true)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = new Vector3(x, y, z);
        if (active) roots.Add(go);
        return go;
    }

    /// <summary>
    /// With worldPositionStays false, x, y and z are local to the parent. The child is itself
    /// active but stays hidden while any parent is inactive.
    /// </summary>
    private static GameObject Child(string name, GameObject parent, float x = 0, float y = 0, float z = 0, int layer = 0)
    {
        var go = new GameObject(name) { layer = layer };
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    /// <summary>
    /// This looks up an instance field of any access on the target's runtime type. A name that
    /// matches no field makes GetField return null, and then SetValue throws.
    /// </summary>
    private static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);

    /// <summary>
    /// Each row gets a slider named name + "Slider" and a field named name + "Field", so the XSens
    /// row's slider is XSensSlider. Every change to the slider calls onSliderChange, including
    /// changes made by Program's slide command.
    /// </summary>
    private static CLIENT_SliderHelperScript SettingRow(GameObject menu, string name, string symbol)
    {
        var row = Child(name, menu).AddComponent<CLIENT_SliderHelperScript>();
        row.symbol = symbol;
        row.low = 0.1f;
        row.high = 10;
        row.isExponential = true;
        row._slider = Child(name + "Slider", row.gameObject).AddComponent<Slider>();
        row._slider.onValueChanged.AddListener(_ => row.onSliderChange());
        row._inputField = Child(name + "Field", row.gameObject).AddComponent<TMP_InputField>();
        return row;
    }

    private static (Slider bar, Slider follow, Image fill, GameObject holder) HealthBar(GameObject entity)
    {
        // The holder sits 1.5 units above the entity's origin and is returned as the fourth item.
        var holder = Child("HealthBar", entity, 0, 1.5f, 0);
        return (Child("HealthBarSlider", holder).AddComponent<Slider>(), Child("HealthBarFollow", holder).AddComponent<Slider>(),
                Child("HealthBarFill", holder).AddComponent<Image>(), holder);
    }

    private static (BoxCollider head, BoxCollider body) Hitboxes(GameObject entity)
    {
        // Centred at 0.75 with size 0.5, the head spans y 0.5 to 1.0. The body, centred at -0.25
        // and 1.5 tall, spans -1.0 to 0.5, so the two meet at 0.5 without overlapping. Only masks
        // that include HitboxMask take them.
        var head = Child("HB_head", entity, 0, 0.75f, 0, Hitbox).AddComponent<BoxCollider>();
        head.size = new Vector3(0.5f, 0.5f, 0.5f);
        var body = Child("HB_body", entity, 0, -0.25f, 0, Hitbox).AddComponent<BoxCollider>();
        body.size = new Vector3(0.8f, 1.5f, 0.8f);
        return (head, body);
    }

    private static GameObject Player(GameObject prefabs)
    {
        // Layer 9 is in none of the masks built in this class.
        var go = Child("Player", prefabs, 0, 0, 0, PlayerLayer);
        go.tag = "Player";
        var controller = go.AddComponent<CharacterController>();
        controller.radius = 0.5f;
        // A controller 2 units tall, centred on the origin, spans y -1 to 1, the same range the
        // two hitboxes cover.
        controller.height = 2;
        var entity = go.AddComponent<SERVER_EntityScript>();
        var player = go.AddComponent<PLAYER_PlayerScript>();
        entity.entityName = "player";
        entity.maxHealth = 100;
        // The camera sits at an eye height of 0.8 units above the origin.
        var camera = Child("Camera", go, 0, 0.8f, 0);
        camera.AddComponent<Camera>();
        player._camera = camera.transform;
        player.UI_physObjs = Child("UI_physObjs", go, 0, 0.8f, 0).transform;
        (player.headCollider, player.bodyCollider) = Hitboxes(go);
        player.PlayerAudioSource = Child("SFX_AudioSource", go).AddComponent<AudioSource>();
        player.nametag = Child("Nametag", go, 0, 1.3f, 0).AddComponent<TextMeshProUGUI>();
        (entity.healthBar, entity.healthBarFollow, entity.healthBarFill, player.healthBar) = HealthBar(go);
        player.UIhealthBar = Child("UIHealthBar", go).AddComponent<Slider>();
        player.visibilityBlockers = DefaultMask | GroundMask;
        player.damageIndicationDecayStyle = PLAYER_PlayerScript.DamageIndicationDecayStyle.Exponential;
        player.damageIndicationDecaySpeed = 0.01f;
        return go;
    }

    private static GameObject Dummy(GameObject prefabs)
    {
        var go = Child("Dummy", prefabs);
        var dummy = go.AddComponent<SERVER_TargetDummyScript>();
        dummy.entityName = "dummy";
        dummy.maxHealth = 100;
        // The dummy's two positions are 6 units apart along z.
        dummy.pos1 = new Vector3(1, 1, 6);
        dummy.pos2 = new Vector3(1, 1, 12);
        dummy.speed = 0.005f;
        // The dummy gets the same head and body colliders as the player, on the Hitbox layer.
        Hitboxes(go);
        (dummy.healthBar, dummy.healthBarFollow, dummy.healthBarFill, _) = HealthBar(go);
        dummy.headshotParticleSystem = Child("HeadshotParticles", go).AddComponent<ParticleSystem>();
        return go;
    }

    private static T Weapon<T>(GameObject prefabs, string name, int magazine, int attack, Vector2 spread) where T : SERVER_WeaponScript
    {
        var weapon = Child(name, prefabs).AddComponent<T>();
        // All five weapons share this pivot and a muzzle 0.6 units ahead of the weapon's origin.
        weapon.pivotPosOnPlayer = new Vector3(0.35f, 0.5f, 0.5f);
        weapon.tracerPos = Child("Muzzle", weapon.gameObject, 0, 0, 0.6f).transform;
        weapon.ammoType = new Sprite { name = name + "Ammo" };
        weapon.SFX_GenericHitSound = new AudioClip { name = "hit" };
        weapon.wv_magazineSize = magazine;
        weapon.wv_attackSpeed = attack;
        weapon.wv_spread = spread;
        return weapon;
    }

    private static T Gun<T>(GameObject prefabs, string name, int magazine, int attack, Vector2 spread, GameObject bullet, float body, float head) where T : WEAPON_BasicGun
    {
        // Gun adds only what WEAPON_BasicGun and its subclasses take: the fire clip, the tracer as
        // bullet, and body and head damage.
        var gun = Weapon<T>(prefabs, name, magazine, attack, spread);
        gun.SFX_FireClip = new AudioClip { name = name };
        gun.bullet = bullet;
        gun.wv_damageBody = body;
        gun.wv_damageHead = head;
        return gun;
    }

    private static SERVER_WeaponScript Rifle(GameObject prefabs, GameObject tracer)
    {
        // The rifle has 30 rounds, attack 5, spread (0.4, 0.6), and 10 body and 15 head damage.
        var rifle = Gun<WEAPON_BasicGun>(prefabs, "Rifle", 30, 5, new Vector2(0.4f, 0.6f), tracer, 10, 15);
        rifle.wv_isFullAuto = true;
        rifle.wv_reloadSpeed = 60;
        rifle.wv_maxRange = 50;
        rifle.PAS_onFire = Child("MuzzleFlash", rifle.gameObject).AddComponent<ParticleSystem>();
        return rifle;
    }

    private static SERVER_WeaponScript Launcher(GameObject prefabs, GameObject grenade)
    {
        // The launcher is made with Weapon, not Gun, so it gets no bullet or damage values. The
        // damage set in this class sits on the grenade's explosion, 50.
        var launcher = Weapon<WEAPON_BasicProjectileWeapon>(prefabs, "Launcher", 4, 30, new Vector2(0, 2));
        launcher.SFX_FireClip = new AudioClip { name = "Launcher" };
        launcher.projectilePrefab = grenade;
        launcher.projectileMuzzleVelocity = 20;
        launcher.wv_reloadSpeed = 90;
        return launcher;
    }

    private static SERVER_WeaponScript Burst(GameObject prefabs, GameObject tracer)
    {
        var burst = Gun<WEAPON_GunAlternateModesScript>(prefabs, "Burst", 24, 20, Vector2.zero, tracer, 12, 18);
        // Each burst fires three bullets, with a delay of 4 between them.
        burst.burstFireSettings = new BurstFire { enabled = true, burstLength = 3, burstDelayBetweenBullets = 4 };
        return burst;
    }

    private static SERVER_WeaponScript Shotgun(GameObject prefabs, GameObject tracer)
    {
        // The shotgun has magazine 6, attack 40, 8 body and 12 head damage, and bulletCount 8.
        var shotgun = Gun<WEAPON_ShotgunScript>(prefabs, "Shotgun", 6, 40, new Vector2(1, 3), tracer, 8, 12);
        shotgun.bulletCount = 8;
        shotgun.inaccuracy = 6;
        shotgun.wv_reloadSpeed = 90;
        return shotgun;
    }

    /// <summary>
    /// The pistol has 12 rounds, attack 10, no spread, and 20 body and 40 head damage.
    /// </summary>
    private static SERVER_WeaponScript Pistol(GameObject prefabs, GameObject tracer) =>
        Gun<WEAPON_BasicGun>(prefabs, "Pistol", 12, 10, Vector2.zero, tracer, 20, 40);

    private static GameObject Grenade(GameObject prefabs, SERVER_ExplosionScript explosion)
    {
        // The grenade is on layer 8, which its collisionMask (193) leaves out, along with the
        // player layer.
        var go = Child("Grenade", prefabs, 0, 0, 0, Projectile);
        var grenade = go.AddComponent<PROJ_GrenadeLauncher_GrenadeScript>();
        grenade.colliderWidth = 0.2f;
        grenade.collisionMask = DefaultMask | GroundMask | HitboxMask;
        grenade.gravityScale = 1;
        grenade.child = Child("Model", go).transform;
        grenade.explosionObj = explosion;
        // The trigger sphere has the same 0.2 radius as colliderWidth.
        var sphere = go.AddComponent<SphereCollider>();
        sphere.isTrigger = true;
        sphere.radius = 0.2f;
        return go;
    }

    private static SERVER_ExplosionScript Explosion(GameObject prefabs)
    {
        var explosion = Child("Explosion", prefabs).AddComponent<SERVER_ExplosionScript>();
        explosion.explosionParticles.Add(Child("Burst", explosion.gameObject).AddComponent<ParticleSystem>());
        explosion.explosionSound = new AudioClip { name = "explosion" };
        explosion.explosionAudioSource = explosion.gameObject.AddComponent<AudioSource>();
        explosion.explosionSoundVolume = 0.5f;
        explosion.wv_explosionLength = 0.4f;
        explosion.wv_explosionSize = 4;
        explosion.wv_explosionWidthMultiplier = 4;
        explosion.wv_damage = 50;
        explosion.wv_selfDamage = 20;
        explosion.wv_explosionKnockback = 12;
        explosion.wv_selfExplosionKnockback = 16;
        return explosion;
    }
}
