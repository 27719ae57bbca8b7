/*
 * Drives a networked first-person player using the FishNet prediction system. On each network
 * tick, the owning client packs its keys and mouse buttons into a 32-bit control word and passes
 * it, with pitch and yaw, to the replicated RunInputs. RunInputs then steps movement, weapon
 * switching and firing. After each tick the server sends an authoritative position and velocity
 * snapshot through Reconcile. During replays the owner re-applies cached explosions for the
 * matching tick. Both weapon slots are spawned on the server from SyncVar IDs, and the active hand
 * is tracked locally so a switch takes effect at once. The tick handlers run only between a
 * start-game call (S_startGame on the server, C_startGame on the owning client) and stopGame, and
 * OnStartNetwork must first have wired up the SyncVar callbacks.
 */
using System.Collections.Generic;
using UnityEngine;
using FishNet.Managing.Timing;
using FishNet.Object.Prediction;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Serializing.Helping;
using FishNet.Transporting;
using TMPro;
using FishNet.Object.Synchronizing;
using System;
using Unity.VisualScripting;
using UnityEngine.UI;
using Unity.Collections;


public class PLAYER_PlayerScript : NetworkBehaviour
{
    /// <summary>
    /// Assigned only in OnStartClient for the object this client owns, so it refers to the local
    /// player.
    /// </summary>
    public static PLAYER_PlayerScript Instance;

    public TextMeshProUGUI nametag;
    public readonly SyncVar<string> Name = new SyncVar<string>();
    /// <summary>
    /// Holds 256 values in the range -1 to 1, built in Start from a fixed seed so every machine
    /// gets the same sequence; GetSpreadRand walks it by index.
    /// </summary>
    public List<float> spreadRandoms = new List<float>();

    [ReadOnly] public Vector3 spread = new Vector3(0f, 0f, 0f);
    /// <summary>
    /// The packed control word from SendControls: bit i holds input slot i, so bit 0 is forward and
    /// bit 10 is reload.
    /// </summary>
    public uint controls;
    /// <summary>
    /// Index of the next spreadRandoms entry; it wraps at 256 and the server pushes it to
    /// observers.
    /// </summary>
    [ReadOnly] public int spreadRandomsPointer = 0;
    public GameObject healthBar;
    public LayerMask visibilityBlockers;
    public Collider headCollider;
    public Collider bodyCollider;



    /// <summary>
    /// Linear subtracts the decay speed each fixed step; Exponential multiplies the strength by one
    /// minus the decay speed.
    /// </summary>
    public enum DamageIndicationDecayStyle{Linear, Exponential}
    public DamageIndicationDecayStyle damageIndicationDecayStyle;
    /// <summary>
    /// Kept between 0 and 1, and written as the alpha of the owner's red damage overlay.
    /// </summary>
    public float currentDamageIndicatorStrength = 0f;
    [Serialize, Header("Damage Indicator")] public float damageIndicationDecaySpeed = 0.01f;


    //properties
    [HideInInspector]public CharacterController cc;
    [HideInInspector] public Transform _camera;
    [HideInInspector] public Transform UI_physObjs;
    public AudioSource PlayerAudioSource;
    /// <summary>
    /// x is pitch, clamped to -85..85; y is yaw, which Look wraps into 0..360.
    /// </summary>
    public Vector2 rotation = Vector2.zero;
    public float currentSpeed = 0;
    public Vector3 velocity = Vector3.zero;
    /// <summary>
    /// Knockback velocity kept apart from walking velocity; it is added in each move and cleared
    /// once the player is grounded.
    /// </summary>
    public Vector3 explosiveVelocity = Vector3.zero;
    [HideInInspector]public bool groundedStatus = false;
    /// <summary>
    /// Whether the previous tick was grounded; ground drag needs two grounded ticks in a row, so
    /// the landing tick still uses aerial drag.
    /// </summary>
    [HideInInspector]public bool groundedFrame = false;
    public bool isGameStarted = false;
    [ReadOnly]public SERVER_WeaponScript weapon0;
    [ReadOnly]public SERVER_WeaponScript weapon1;
    public readonly SyncVar<bool> IsOffhanding = new SyncVar<bool>();
    /// <summary>
    /// The hand actually shown, set by UpdateWeaponVisual(bool); weapon() reads it rather than the
    /// SyncVar, so a predicted switch applies before the server echoes it.
    /// </summary>
    private bool _offhandingCache = false;
    public readonly SyncVar<int> weapon0ID = new SyncVar<int>();
    public readonly SyncVar<int> weapon1ID = new SyncVar<int>();
    [HideInInspector]public SERVER_EntityScript escr;
    /// <summary>
    /// Mouse flags are recomputed every frame, while kb1, kb2 and kbr latch on key-down and are
    /// cleared only when a tick consumes them, so a press between ticks is not lost.
    /// </summary>
    private bool mb0 = false, mb1 = false, mb2 = false, kb1 = false, kb2 = false, kbr=false;
    public Slider UIhealthBar;


    /// <summary>
    /// When set, the next RunInputs places the player at S_teleportQueue and zeroes both velocities
    /// instead of moving.
    /// </summary>
    [ReadOnly] public bool S_isTeleporting;
    [ReadOnly] public Vector3 S_teleportQueue;

    [ReadOnly]public int S_deadFrames = 0;

    //prediction tracking
    public PreciseTick CurrentPreciseTick;
    public uint currentTick;
    /// <summary>
    /// Set to the reconciled tick by Reconcile, then incremented once for each replayed input.
    /// </summary>
    public uint reconcilingTick;
    [HideInInspector] public ReplicateState CurrentReplicateState;
    public uint localReconciliationTimeForLocalSimulation;
    /// <summary>
    /// Ticks since the last reconcile during replay; currentTick plus this value keys
    /// explosionCache for the input being replayed.
    /// </summary>
    public uint localReconciliationTimeDifferential;
    private uint lastLocalReconcileTick;

    //explosion management
    public class cacheExplosion
    {
        public int type { get; set; }
        public Vector3 position { get; set; }
        public PLAYER_PlayerScript target { get; set; }
        public SERVER_EntityScript source { get; set; }
        public bool doDamage { get; set; }
        public float selfKnockback { get; set; }
        public float knockback { get; set; }
        public bool isSource { get; set; }

        public cacheExplosion(int type, Vector3 position, PLAYER_PlayerScript target, SERVER_EntityScript source, bool doDamage, float selfKnockback, float knockback, bool isSource)
        {
            this.type = type;
            this.position = position;
            this.target = target;
            this.source = source;
            this.doDamage = doDamage;
            this.selfKnockback = selfKnockback;
            this.knockback = knockback;
            this.isSource = isSource;
        }
    }
    /// <summary>
    /// Explosions grouped by tick; the owner replays a tick's list while replaying inputs, and a
    /// live tick deletes any entry for its own tick.
    /// </summary>
    public Dictionary<uint, List<cacheExplosion>> explosionCache = new Dictionary<uint, List<cacheExplosion>>();

    /// <summary>
    /// Per-tick input record. FishNet manages _tick through GetTick and SetTick, while Tick is a
    /// separate PreciseTick captured when the input is built.
    /// </summary>
    public struct MovementData : IReplicateData
    {
        private uint _tick;
        public uint Controls;
        public float Pitch;
        public float Yaw;
        public PreciseTick Tick;

        public MovementData(uint controls, float pitch, float yaw, PreciseTick pt)
        {
            _tick = 0;
            Controls = controls;
            Pitch = pitch;
            Yaw = yaw;
            Tick = pt;
        }

        public readonly uint GetTick() => _tick;
        public void SetTick(uint value) => _tick = value;
        public void Dispose() { }
    }

    /// <summary>
    /// Authoritative state restored on clients before they replay inputs.
    /// </summary>
    public struct ReconciliationData : IReconcileData
    {
        private uint _tick;
        public readonly Vector3 Position;
        public readonly Quaternion Rotation;
        public readonly Vector3 Velocity;
        public readonly Vector3 ExplosiveVelocity;

        public ReconciliationData(Vector3 position, Quaternion rotation, Vector3 velocity, Vector3 explosiveVel)
        {
            _tick = 0;
            Position = position;
            Rotation = rotation;
            Velocity = velocity;
            ExplosiveVelocity = explosiveVel;
        }

        public readonly uint GetTick() => _tick;
        public void SetTick(uint value) => _tick = value;
        public void Dispose() { }
    }



    //facilitation
    [ServerRpc]
    private void SetName(string value)
    {
        Name.Value = value;
    }
    /// <summary>
    /// RunInputs reads the returned array with the same indices the tick handler used to pack the
    /// bits.
    /// </summary>
    private bool[] GetControls(uint intCon)
    {
        return Helpers.DeserializeUint(intCon);
    }
    private bool[] GetControls()
    {
        return GetControls(controls);
    }
    /// <summary>
    /// Walks from bit 31 down to 0, shifting left each time, so bits[0] ends in the least
    /// significant bit; with only w and Space held, bits 0 and 4 give 17. It needs at least 32
    /// entries, and it only stores the word, sending nothing.
    /// </summary>
    private void SendControls(bool[] bits)
    {
        uint compiledControls = 0;
        for (int i = 31; i >= 0; i--)
        {
            compiledControls <<= 1;
            if (bits[i])
            {
                compiledControls |= 1;
            }
        }

        controls = compiledControls;
    }





    /// <summary>
    /// Returns the current entry and advances the index modulo 256. On the server, any integer
    /// modulo 1 is 0, so every call broadcasts the new index to keep observers aligned.
    /// </summary>
    public float GetSpreadRand()
    {
        float x = spreadRandoms[spreadRandomsPointer];
        spreadRandomsPointer = (spreadRandomsPointer + 1) % 256;
        if (base.IsServerInitialized)
        {
            if (spreadRandomsPointer % 1 == 0) {
                resetSpreadRandoms_RPC(spreadRandomsPointer);
            }
        }
        return x;
    }
    /// <summary>
    /// Observers overwrite their index with the server's value, so their next GetSpreadRand reads
    /// the same entry.
    /// </summary>
    [ObserversRpc]
    public void resetSpreadRandoms_RPC(int syncPos)
    {
        spreadRandomsPointer = syncPos;
    }




    /// <summary>
    /// Reseeding with a constant makes each peer produce the identical 256-value table; this also
    /// resets the shared UnityEngine.Random state for other callers.
    /// </summary>
    void Start()
    {
        UnityEngine.Random.InitState(1999272);
        for (int i = 0; i < 256; i++) {
            spreadRandoms.Add(UnityEngine.Random.Range(-1f, 1f));
        }
        
    }

    /// <summary>
    /// Adds to the overlay strength and clamps it, so 0.9 plus 0.3 gives 1.
    /// </summary>
    public void TakeDamage(float amount)
    {
        currentDamageIndicatorStrength = Mathf.Clamp(currentDamageIndicatorStrength + amount, 0, 1);
    }
    /// <summary>
    /// With speed 0.01, Linear takes a full indicator to 0 in 100 fixed steps, while Exponential
    /// leaves 0.99, then 0.9801, and so on. The clamp stops Linear from going negative.
    /// </summary>
    private void DecayDamageIndicatorFixedTime()
    {
        if (this.damageIndicationDecayStyle == DamageIndicationDecayStyle.Linear)
        {
            currentDamageIndicatorStrength -= damageIndicationDecaySpeed;
        }
        if (this.damageIndicationDecayStyle == DamageIndicationDecayStyle.Exponential)
        {
            currentDamageIndicatorStrength *= 1 - damageIndicationDecaySpeed;
        }
        currentDamageIndicatorStrength = Mathf.Clamp(currentDamageIndicatorStrength, 0, 1);
        // Only the owner's overlay is tinted; other players' indicators decay without being shown.
        if (IsOwner)
        {
            CLIENT_ClientManager.Instance.currentDamageIndicatorImage.color = new Color(1, 0, 0, currentDamageIndicatorStrength);
        }
    }
    void FixedUpdate()
    {
        DecayDamageIndicatorFixedTime();
    }

    /// <summary>
    /// Sphere-casts down from the body centre, ignoring triggers. For a controller with height 2
    /// and radius 0.5 it normally uses radius 0.5 over 0.6. While explosive velocity is rising, it
    /// uses radius 0.25 over 0.9, a thinner and longer probe.
    /// </summary>
    public bool isGrounded()
    {
        Ray floorCast = new Ray(this.transform.position, Vector3.down);
        return Physics.SphereCast(floorCast, (explosiveVelocity.y > 0 ? cc.radius * 0.5f : cc.radius), (explosiveVelocity.y > 0 ? cc.radius * 0.6f : 0) + ((cc.height/2) - 0.4f), SERVER_settingsScript.Instance.sv_groundedLayers.Value, QueryTriggerInteraction.Ignore);
    }

    /// <summary>
    /// Refills both magazines, so both weapon slots must be populated.
    /// </summary>
    public void forcedReload()
    {
        weapon0.currentAmmo = weapon0.wv_magazineSize;
        weapon1.currentAmmo = weapon1.wv_magazineSize;
    }

    [ObserversRpc]
    public void forcedReload_RPC()
    {
        forcedReload();
    }

    public SERVER_WeaponScript weapon()
    {
        return(!_offhandingCache) ? weapon0 : weapon1;
    }
    public SERVER_WeaponScript weapon(bool forceHand)
    {
        return (!forceHand) ? weapon0 : weapon1;
    }

    /// <summary>
    /// Only the server destroys the old instance, instantiates the prefab at gunsList[ID] under the
    /// player, links it back to this player and spawns it for the owner. Every peer then refreshes
    /// visibility, which does nothing until both slots exist.
    /// </summary>
    public void RefreshWeapon(int slot = 0)
    {
        if (slot == 0)
        {
            if (IsServerInitialized)
            {
                if (weapon0 != null)
                {
                    Destroy(weapon0.gameObject);
                }
                weapon0 = Instantiate(CLIENT_ClientManager.Instance.gunsList[this.weapon0ID.Value].gameObject, this.transform).GetComponent<SERVER_WeaponScript>();
                weapon0.gameObject.SetActive(true);
                weapon0.source = this;
                weapon0.slot.Value = slot;
                FishNet.InstanceFinder.ServerManager.Spawn(weapon0.gameObject, Owner);
                UpdateWeaponTransform(weapon0);
            }
        }

        if (slot == 1)
        {
            if (IsServerInitialized)
            {
                if (weapon1 != null)
                {
                    Destroy(weapon1.gameObject);
                }
                weapon1 = Instantiate(CLIENT_ClientManager.Instance.gunsList[this.weapon1ID.Value].gameObject, this.transform).GetComponent<SERVER_WeaponScript>();
                weapon1.gameObject.SetActive(true);
                weapon1.source = this;
                weapon1.slot.Value = slot;
                FishNet.InstanceFinder.ServerManager.Spawn(weapon1.gameObject, Owner);
                UpdateWeaponTransform(weapon1);
            }
        }
        UpdateWeaponVisual();
    }

    /// <summary>
    /// Zeroes the player and UI_physObjs rotations so the pivot offset lands in the unrotated
    /// frame. It parents under the player to place the weapon, then reparents under UI_physObjs,
    /// keeping its world position so it follows pitch. Both rotations are restored afterwards;
    /// without the zeroing, the offset would be rotated by the current view.
    /// </summary>
    public void UpdateWeaponTransform(SERVER_WeaponScript weapon)
    {
        Quaternion ogPlayerRotation = this.transform.rotation;
        Quaternion ogCamRotation = UI_physObjs.rotation;
        this.transform.rotation = Quaternion.identity;
        UI_physObjs.rotation = Quaternion.identity;
        weapon.transform.SetParent(this.transform);
        weapon.transform.localPosition = weapon.pivotPosOnPlayer;
        weapon.transform.SetParent(UI_physObjs);
        weapon.transform.localEulerAngles = (weapon.pivotRotOnPlayer);
        this.transform.rotation = ogPlayerRotation;
        UI_physObjs.rotation = ogCamRotation;
    }
    /// <summary>
    /// Takes the spread from the hand active before the switch, because weapon() still reads the
    /// old cache. It copies that spread to the newly shown weapon so switching keeps the recoil,
    /// then updates the cache last.
    /// </summary>
    private void UpdateWeaponVisual(bool offhanding)
    {
        if (weapon0 == null || weapon1 == null)
        {
            return;
        }
        Vector2 spreadCache = weapon().spread;
        if (offhanding)
        {
            weapon0.gameObject.SetActive(false);
            weapon1.gameObject.SetActive(true);
            weapon1.spread = spreadCache;
        }
        else
        {
            weapon1.gameObject.SetActive(false);
            weapon0.gameObject.SetActive(true);
            weapon0.spread = spreadCache;
        }
        _offhandingCache = offhanding;
    }


    private void UpdateWeaponVisual()
    {
        UpdateWeaponVisual(IsOffhanding.Value);
    }
    /// <summary>
    /// Matches the SyncVar OnChange signature; only the new value is used.
    /// </summary>
    private void UpdateWeaponVisual(bool prev, bool next, bool asServer)
    {
        UpdateWeaponVisual(next);
    }
    private void S_setOffhanding(bool value)
    {
        this.IsOffhanding.Value = value;
    }
    /// <summary>
    /// Slots other than 0 and 1 are ignored. Changing an ID SyncVar fires its OnChange handler,
    /// which rebuilds that slot.
    /// </summary>
    public void setWeapon(int slot, int weaponID)
    {
        if (slot == 0)
        {
            this.weapon0ID.Value = weaponID;
        }
        if (slot == 1)
        {
            this.weapon1ID.Value = weaponID;
        }
    }

    /// <summary>
    /// Rejects IDs outside gunsList before they can index it in RefreshWeapon.
    /// </summary>
    [ServerRpc]
    public void setWeapon_RPC(int slot, int weaponID)
    {
        if (weaponID < 0 || weaponID >= CLIENT_ClientManager.Instance.gunsList.Count)
        {
            return;
        }
        setWeapon(slot, weaponID);
    }

    public void weaponID_OnChange_mainHand(int prev, int next, bool asServer)
    {
        RefreshWeapon(0);
    }
    public void weaponID_OnChange_offHand(int prev, int next, bool asServer)
    {
        RefreshWeapon(1);
    }

    /// <summary>
    /// Links this object to its entity script, registers it with the game manager and hooks the
    /// name, hand and weapon-ID callbacks before any values are set. The server then assigns
    /// weapons 0 and 1. The explicit refresh calls build both slots whether or not the change
    /// callbacks ran. The camera stays off until a start-game call.
    /// </summary>
    public override void OnStartNetwork()
    {
        escr = this.GetComponent<SERVER_EntityScript>();
        escr.pls = this;
        IsOffhanding.OnChange += UpdateWeaponVisual;
        SERVER_GameManagementScript.Instance.N_Players.Add(this);
        _camera.gameObject.SetActive(false);
        Name.OnChange += UpdateTag;
        
        weapon0ID.OnChange += weaponID_OnChange_mainHand;
        weapon1ID.OnChange += weaponID_OnChange_offHand;

        if (IsServerInitialized)
        {
            setWeapon(0, 0);
            setWeapon(1, 1);
        }
        RefreshWeapon(0);
        RefreshWeapon(1);
        UpdateWeaponVisual();
    }
    /// <summary>
    /// The owning client registers itself as the local player and sends its chosen name to the
    /// server; other players' screen-space health bars are hidden.
    /// </summary>
    public override void OnStartClient()
    {
        if (base.IsOwner)
        {
            Instance = this;
            CLIENT_ClientManager.Instance.pls = this;
            SetName(CLIENT_ClientManager.Instance.playerName);
            SERVER_GameManagementScript.Instance.C_PlayerScr = this;
        }

        if (!base.IsOwner)
        {
            this.UIhealthBar.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Undoes the N_Players registration done in OnStartNetwork.
    /// </summary>
    public override void OnStopServer()
    {
        SERVER_GameManagementScript.Instance.N_Players.Remove(this);
        
    }
    /// <summary>
    /// The isGameStarted guard makes repeat calls no-ops. Unlike C_startGame, this subscribes tick
    /// handlers for every player's object, so the server simulates all of them, and it restores
    /// full health.
    /// </summary>
    public void S_startGame()
    {
        if (isGameStarted)
        {
            return;
        }
        isGameStarted = true;

        escr.SetHealth(escr.maxHealth);

        base.TimeManager.OnTick += TimeManagerTickEventHandler;
        base.TimeManager.OnPostTick += TimeManagerPostTickEventHandler;
        _camera.gameObject.SetActive(false);
        if (IsOwner)
        {
            
            _camera.gameObject.SetActive(true);
            Cursor.lockState = CursorLockMode.Locked;
        }
        UpdateWeaponVisual();
    }
    /// <summary>
    /// On a client, only the owned player subscribes to ticks; other players' objects keep
    /// isGameStarted set but never tick here.
    /// </summary>
    public void C_startGame()
    {
        if (isGameStarted)
        {
            return;
        }
        isGameStarted = true;

        if (IsOwner)
        {
            base.TimeManager.OnTick += TimeManagerTickEventHandler;
            base.TimeManager.OnPostTick += TimeManagerPostTickEventHandler;
            _camera.gameObject.SetActive(true);
            Cursor.lockState = CursorLockMode.Locked;
            print("u_started game on client");
        }
        UpdateWeaponVisual();
    }

    public override void OnStopNetwork()
    {
        // Another player's object leaving must not unlock this player's cursor.
        if (IsOwner)
            stopGame();
    }

    /// <summary>
    /// Removing handlers that were never added is harmless, so this can run on objects that never
    /// started.
    /// </summary>
    public void stopGame()
    {
        isGameStarted = false;

        base.TimeManager.OnTick -= TimeManagerTickEventHandler;
        base.TimeManager.OnPostTick -= TimeManagerPostTickEventHandler;
        _camera.gameObject.SetActive(false);
        Cursor.lockState = CursorLockMode.None;
    }

    private void UpdateTag(string prev, string next, bool asServer)
    {
        nametag.text = next;
    }

    public override void Awake()
    {
        cc = GetComponent<CharacterController>();
        base.Awake();
    }

    public float time = 0;
    /// <summary>
    /// Body yaw follows rotation.y every frame for the owner. Look only runs while the settings
    /// menu is closed and the game is in PLAY, and the camera is written with spread included.
    /// </summary>
    private void Update()
    {
        time += Time.deltaTime;
        if (IsOwner)
        {
            this.transform.rotation = Quaternion.Euler(new Vector3(0, rotation.y, 0));


            mb0 = false;
            mb1 = false;
            mb2 = false;
            if (Input.GetMouseButton(0) || Input.GetMouseButtonDown(0))
            {
                mb0 = true;
            }
            if (Input.GetMouseButton(1) || Input.GetMouseButtonDown(1))
            {
                mb1 = true;
            }
            if (Input.GetMouseButton(2) || Input.GetMouseButtonDown(2))
            {
                mb2 = true;
            }

            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                kb1 = true;
            }
            if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                kb2 = true;
            }

            if (Input.GetKeyDown(KeyCode.R))
            {
                kbr = true;
            }



            if (!(CLIENT_ClientManager.Instance.settingsMenuOpen) && SERVER_GameManagementScript.Instance.currentGameState.Value == SERVER_GameManagementScript.GameState.PLAY)
            {
                Look();
                this.writeTotalRotation(this.GetTotalRotation());
            }
        }
    }
    /// <summary>
    /// Mouse deltas are scaled by 3 times the sensitivity. Yaw of -10 becomes 350 and 370 becomes
    /// 10, but the +360 only lifts values down to -360.
    /// </summary>
    public void Look()
    {
        rotation.y += Input.GetAxisRaw("Mouse X") * 3 * CLIENT_ClientManager.Settings.cv_xSens;
        rotation.x += -Input.GetAxisRaw("Mouse Y") * 3 * CLIENT_ClientManager.Settings.cv_ySens;
        rotation.x = Mathf.Clamp(rotation.x, -85f, 85f);
        //makes rotations formatted 0 - 360 instead of -180 to 180
        rotation.y = (rotation.y + 360) % 360;
    }
    /// <summary>
    /// For the owner, the weapon's spread is added on top of aim; other players' rotation already
    /// holds the received total.
    /// </summary>
    public Vector3 GetTotalRotation()
    {
        return !IsOwner ? rotation : rotation + this.weapon().spread;
    }
    /// <summary>
    /// Pitch goes to the camera and the weapon holder, and yaw to the body. Only non-owners store
    /// the value back, since the owner's rotation must exclude spread, or spread would pile up
    /// every frame.
    /// </summary>
    public void writeTotalRotation(Vector3 newRotation)
    {
        _camera.localRotation = Quaternion.Euler(new Vector3(newRotation.x, 0, 0));
        UI_physObjs.localRotation = Quaternion.Euler(new Vector3(newRotation.x, 0, 0));
        this.transform.rotation = Quaternion.Euler(new Vector3(0, newRotation.y, 0));
        if (!IsOwner)
        {   
            rotation = new Vector2(newRotation.x, newRotation.y);
        }
    }
    [ObserversRpc(ExcludeOwner = true)]
    public void emailTotalRotation(Vector3 newRotation)
    {
        writeTotalRotation(newRotation);
    }

    /// <summary>
    /// Shows the owner's health as a 0..1 fraction. For other players, a line from their camera to
    /// the local player's camera that hits a blocker hides their tag and bar and skips
    /// billboarding. Otherwise the tag turns to face the main camera, or the local player's camera
    /// if there is none.
    /// </summary>
    private void LateUpdate()
    {
        if (this.IsOwner)
        {
            this.UIhealthBar.value = this.escr.health.Value/this.escr.maxHealth;
        }
        if (!IsOwner && SERVER_GameManagementScript.Instance.currentGameState.Value == SERVER_GameManagementScript.GameState.PLAY)
        {
            if (Physics.Linecast(this._camera.position, CLIENT_ClientManager.Instance.pls._camera.position, visibilityBlockers))
            {
                nametag.gameObject.SetActive(false);
                this.healthBar.SetActive(false);
                return;
            }
            else
            {
                nametag.gameObject.SetActive(true);
                this.healthBar.SetActive(true);
            }

            if (Camera.main != null) {
                nametag.transform.rotation = Camera.main.transform.rotation;
            } else
            {
                nametag.transform.rotation = SERVER_GameManagementScript.Instance.C_PlayerScr._camera.transform.rotation;
            }
        }
    }

    /// <summary>
    /// The owner builds slots 0..10 in a fixed order: w, s, a, d, Space, key 1, key 2, three mouse
    /// buttons and R. With the settings menu open the list stays empty, so every bit is 0 and the
    /// key latches are kept until it closes. Non-owners pass default data so the prediction system
    /// can supply that object's inputs.
    /// </summary>
    private void TimeManagerTickEventHandler()
    {
        if (IsOwner)
        {
            //forward back left right jump
            //weapon1 weapon2 mb0 mb1 mb2 r
            List<bool> inputBits = new List<bool>();
            if (!(CLIENT_ClientManager.Instance.settingsMenuOpen))
            {
                inputBits.Add(Input.GetKey("w"));
                inputBits.Add(Input.GetKey("s"));
                inputBits.Add(Input.GetKey("a"));
                inputBits.Add(Input.GetKey("d"));
                inputBits.Add(Input.GetKey(KeyCode.Space));
                inputBits.Add(kb1);
                kb1 = false;
                inputBits.Add(kb2);
                kb2 = false;
                inputBits.Add(mb0);
                inputBits.Add(mb1);
                inputBits.Add(mb2);
                inputBits.Add(kbr);
                kbr = false;
            }
            bool[] controlBits = new bool[32];
            for (int i = 0; i < inputBits.Count; i++)
            {
                controlBits[i] = inputBits[i];
            }
            this.SendControls(controlBits);
            MovementData md = new MovementData(controls, this.GetTotalRotation().x, this.GetTotalRotation().y, base.TimeManager.GetPreciseTick(TickType.LastPacketTick));
            RunInputs(md, ReplicateState.Invalid, Channel.Unreliable);
        }
        else
        {
            RunInputs(default, ReplicateState.Invalid, Channel.Unreliable);
        }
    }

    private void TimeManagerPostTickEventHandler()
    {
        if (!IsServerStarted)
            return; //Data can only be changed on server so no need to reconcile for clients or host.

        CreateReconcile();
    }
    [Replicate]
    private void RunInputs(MovementData md, ReplicateState replicateState = ReplicateState.Invalid, Channel channel = Channel.Unreliable)
    {
        // Live ticks advance both counters and record the local tick, which is later used to drop
        // this tick's explosion cache.
        if (replicateState == ReplicateState.CurrentCreated)
        {
            localReconciliationTimeForLocalSimulation++;
            localReconciliationTimeDifferential++;
            CurrentPreciseTick = base.TimeManager.GetPreciseTick(TickType.LocalTick);
        }
        // The first replay after a reconcile resets the differential to 0, and each later replay
        // adds 1. With currentTick 100, the replays map to cache ticks 100, 101, 102 and so on.
        if (replicateState == ReplicateState.ReplayedCreated)
        {
            if (lastLocalReconcileTick != currentTick)
            {
                lastLocalReconcileTick = currentTick;
                localReconciliationTimeDifferential = 0;
            }
            else
            {
                localReconciliationTimeDifferential++;
            }
        }

        bool[] inputs = GetControls(md.Controls);
        // True only on the first replayed call after a different state, so every enabled
        // predictable rewinds once per replay before stepping.
        bool replayStarted = CurrentReplicateState != replicateState && replicateState == ReplicateState.ReplayedCreated;
        CurrentReplicateState = replicateState;
        if (replicateState == ReplicateState.ReplayedCreated)
        {
            reconcilingTick++;
        }

        foreach (PredictableNetworkBehaviour predictable in PredictableNetworkBehaviour.PredictableNetworkBehaviours)
        {
            if (predictable.enabled)
            {
                if (replayStarted)
                {
                    predictable.Reconcile();
                }
                predictable.PredictionStep();
                if (replicateState == ReplicateState.CurrentCreated)
                {
                    predictable.CapturePosition();
                }
            }
        }

        // Replays and non-owners apply the input's view; on a live owner tick, Update has already
        // set it.
        if (!IsOwner || replicateState == ReplicateState.ReplayedCreated)
        {
            this.writeTotalRotation(new Vector3(md.Pitch, md.Yaw, 0));
        }
        if (!IsOwner)
        {
            rotation = new Vector2(md.Pitch, md.Yaw);
        }
        if (IsServerInitialized)
        {
            updateCamRPC(md.Pitch, md.Yaw);
        }

        // XOR ignores pressing both keys or neither; key 2 (slot 6) selects the offhand. Replays
        // skip this so they cannot switch hands again.
        if ((inputs[5] ^ inputs[6]) && replicateState != ReplicateState.ReplayedCreated)
        {
            bool offhanding = inputs[6];
            if (IsServerInitialized)
            {
                S_setOffhanding(offhanding);
            }
            UpdateWeaponVisual(offhanding);
        }

        // Grounded is cleared at once when airborne, but only copied to groundedFrame after the
        // drag step below.
        groundedStatus = isGrounded();
        if (!groundedStatus)
        {
            groundedFrame = false;
        }

        // Forward and back change x, and left and right change z. Rotating by yaw minus 90 maps
        // local +x to the facing direction: at yaw 0, forward becomes (0,0,1) and left becomes
        // (-1,0,0).
        Vector3 moveDirection = Vector3.zero;
        if (inputs[0])
        {
            moveDirection.x++;
        }
        if (inputs[1])
        {
            moveDirection.x--;
        }
        if (inputs[2])
        {
            moveDirection.z++;
        }
        if (inputs[3])
        {
            moveDirection.z--;
        }
        moveDirection = Quaternion.Euler(this.transform.rotation.eulerAngles + new Vector3(0, -90, 0)) * moveDirection;

        Vector3 horizontalVelocity = new Vector3(velocity.x, 0, velocity.z);
        // Speed is added only up to moveSpeed, capped at moveSpeed/50 per tick. With moveSpeed 10,
        // speed 9.9 along the wished direction gains 0.1, while 0 or backward motion gains 0.2.
        // With no keys held, the normalized direction is zero and nothing is added; gravity is
        // subtracted every tick.
        currentSpeed = Vector3.Dot(horizontalVelocity, moveDirection.normalized);
        float moveSpeed = SERVER_settingsScript.Instance.sv_moveSpeed.Value;
        float addedSpeed = Mathf.Clamp(moveSpeed - currentSpeed, 0, moveSpeed / 50f);
        Vector3 newHorizontalVelocity = horizontalVelocity + moveDirection.normalized * addedSpeed;
        velocity = new Vector3(newHorizontalVelocity.x, velocity.y - SERVER_settingsScript.Instance.sv_gravityMult.Value, newHorizontalVelocity.z);

        if (groundedFrame)
        {
            // Ground drag also zeroes vertical velocity, cancelling built-up gravity while
            // standing.
            float groundDrag = SERVER_settingsScript.Instance.sv_groundDrag.Value;
            velocity = new Vector3(velocity.x * groundDrag, 0, velocity.z * groundDrag);
        }
        else
        {
            float aerialDrag = SERVER_settingsScript.Instance.sv_aerialDrag.Value;
            velocity = new Vector3(velocity.x * aerialDrag, velocity.y, velocity.z * aerialDrag);
        }
        groundedFrame = groundedStatus;

        // The jump sets vertical velocity after drag, so it survives this tick. Upward explosive
        // velocity is folded into normal velocity: horizontal parts are added and vertical becomes
        // 0.96 of it. Any explosive velocity is then cleared on the ground.
        if (groundedStatus)
        {
            if (inputs[4])
            {
                velocity = new Vector3(velocity.x, SERVER_settingsScript.Instance.sv_jumpForce.Value, velocity.z);
            }
            if (explosiveVelocity.y > 0)
            {
                velocity = new Vector3(velocity.x + explosiveVelocity.x, explosiveVelocity.y * 0.96f, velocity.z + explosiveVelocity.z);
            }
            explosiveVelocity = Vector3.zero;
        }

        if (S_isTeleporting)
        {
            S_isTeleporting = false;
            this.transform.position = S_teleportQueue;
            velocity = Vector3.zero;
            explosiveVelocity = Vector3.zero;
        }
        else
        {
            // Each tick moves by one sixtieth of walking plus explosive velocity.
            cc.Move((velocity + explosiveVelocity) / 60f);
        }
        // Replaces the earlier projected speed with the plain horizontal speed.
        currentSpeed = new Vector3(velocity.x, 0, velocity.z).magnitude;

        // Firing, reloading and cache clearing happen only on live ticks, so replayed inputs never
        // shoot again.
        if (replicateState == ReplicateState.CurrentCreated)
        {
            if (explosionCache.ContainsKey(CurrentPreciseTick.Tick))
            {
                explosionCache.Remove(CurrentPreciseTick.Tick);
                Debug.LogWarning("Removed cache: " + CurrentPreciseTick.Tick);
            }
            SERVER_WeaponScript currentWeapon = weapon();
            currentWeapon.evalMB0(inputs[7]);
            currentWeapon.evalMB1(inputs[8]);
            currentWeapon.evalMB2(inputs[9]);
            if (inputs[10])
            {
                currentWeapon.Reload();
            }
        }

        // The owner re-applies the replayed view and re-simulates the explosions cached for the
        // tick this input belongs to.
        if (IsOwner && replicateState == ReplicateState.ReplayedCreated)
        {
            this.writeTotalRotation(new Vector3(md.Pitch, md.Yaw, 0));
            uint cacheTick = currentTick + localReconciliationTimeDifferential;
            if (explosionCache.ContainsKey(cacheTick))
            {
                foreach (cacheExplosion explosion in explosionCache[cacheTick])
                {
                    SERVER_ExplosionScript.simulateExplosion(explosion.type, explosion.position, explosion.target, explosion.source, explosion.doDamage, explosion.selfKnockback, explosion.knockback, explosion.isSource);
                }
            }
        }
    }


    /// <summary>
    /// Owners are skipped because their view is already local.
    /// </summary>
    [ObserversRpc]
    public void updateCamRPC(float Pitch, float Yaw)
    {
        if (IsOwner)
            return;
        Vector3 newRotation = new Vector3(Pitch, Yaw, 0);
        this.writeTotalRotation(newRotation);
    }

    


    /// <summary>
    /// Restores the authoritative state and marks both counters with the snapshot's tick, which
    /// replay then counts forward from.
    /// </summary>
    [Reconcile]
    private void Reconcile(ReconciliationData rd, Channel channel = Channel.Unreliable)
    {
        this.transform.position = rd.Position;
        this.transform.rotation = rd.Rotation;
        velocity = rd.Velocity;
        explosiveVelocity = rd.ExplosiveVelocity;
        reconcilingTick = rd.GetTick();
        currentTick = rd.GetTick();
    }


    public override void CreateReconcile()
    {
        ReconciliationData rd = new ReconciliationData(transform.position, transform.rotation, velocity, explosiveVelocity);

        /* Human physics engines cannot be simulated in the exact same way
         * between different machines. Therefor, floating point errors will still occur
         * in the simulation even if we use the same inputs.
         * For best consistency when using human based physics
         * only Server should ever send state updates. The slight variation of physics
         * between machines (or clients) is too high to be used for reconciles. */
        Reconcile(rd);
    }
    /// <summary>
    /// Walks up the parent chain; it returns true when target is this player's transform or a
    /// descendant of it, such as an attached weapon, and false on reaching the root.
    /// </summary>
    public bool recursivelyCheckIfTargetIsSource(Transform target)
    {
        if (target == null)
        {
            return false;
        }
        if (target == this.transform)
        {
            return true;
        }
        return recursivelyCheckIfTargetIsSource(target.parent);
    }
}
