/*
 * Keeps a damageable entity's health in a SyncVar that only the server writes, applying damage
 * with invulnerability frames and kill credit, and respawning players whose health reaches zero.
 * S_iframes is set on the server and mirrored to observers by RPC, and every instance counts it
 * down each fixed step. The owning client subscribes to health changes to pass each drop to its
 * player script, and LateUpdate draws the health bar plus a slower follow bar.
 */
using FishNet.Object;
using FishNet.Object.Synchronizing;
using TMPro;
using Unity.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SERVER_EntityScript : NetworkBehaviour
{ //damageable entity code
    public string entityName;

    //health- NOTE, HealthBarScript.cs running on client versions take care of their own health loss: this code runs on the server only!
    [Tooltip("max health")]
    public float maxHealth = 100;

    [SerializeField]
    private float i_health;
    public readonly SyncVar<float> health = new SyncVar<float>();
    public int S_iframes; //iframes are s only

    /// <summary>
    /// Reset by every S_Damage call, even one blocked by iframes, and lowered each server fixed
    /// step; dummy regen starts below -200, i.e. after 201 quiet steps.
    /// </summary>
    private int S_combatTimer = 0; //no health regen while recieving or giving out damage

    //ui/vfx elements:
    [Unity.VisualScripting.Serialize]
    [Header("objectRefs")]
    //health bar
    public Slider healthBar;
    public Image healthBarFill;
    public Slider healthBarFollow;
    [ReadOnly] public float sliderCache;
    /// <summary>
    /// Holds (progress, from, to) for the follow bar's lerp.
    /// </summary>
    [ReadOnly] public Vector3 lerp3_sliderCache;
    public float healthBarSliderFollowSpeed = 1;
    [ReadOnly] public PLAYER_PlayerScript pls;

    [ReadOnly] public SERVER_EntityScript killCredit;
    public ParticleSystem headshotParticleSystem;

    public void SetHealth(float value)
	{
        health.Value = value;
	}

    public void setIFrames(int newValue)
    {
        S_iframes = newValue;
        
        // The assignment above applies on the server at once; the RPC copies the value to clients
        // so their bar colour and countdown match.
        recieveIFrames_RPC(newValue);
    }

    [ObserversRpc]
    public void recieveIFrames_RPC(int newValue)
    {
        S_iframes = newValue;
    }

    public override void OnStartServer()
	{
        health.Value = maxHealth;
	}

    public override void OnStartClient()
	{
        if (IsOwner)
        {
            // Only the owner subscribes, so damage feedback runs once, on that player's own
            // client.
            health.OnChange += sendDamage;
        }
	}

    virtual public void S_Damage(float damage, SERVER_EntityScript source)
    {
        S_combatTimer = 0;

        if (S_iframes > 0) //hit during iframe
            return;

        // Self-damage, such as falling, keeps the last attacker's credit.
        if(source != this)
            killCredit = source;

        SetHealth(health.Value - damage);

        if(health.Value <= 0)
        {
            SetHealth(0);
            if (pls != null)
            {
                if (killCredit != null)
                    SERVER_GameManagementScript.Instance.S_addKill(killCredit.pls);

                // Respawn: full health, a random FFA spawn 1 m up, reload on server and clients,
                // then 60 steps of iframes. Random.Range excludes its int maximum, so the index
                // stays inside the list.
                SetHealth(maxHealth);
                S_combatTimer = 0;
                S_Teleport(SERVER_MapScript.Instance.respawns_FFA[Random.Range(0, SERVER_MapScript.Instance.respawns_FFA.Count)].position + new Vector3(0, 1f, 0));
                pls.forcedReload();
                pls.forcedReload_RPC();

                setIFrames(60);
                killCredit = null;
            }

            if (entityName == "dummy")
            {
                // During these 100 steps FixedUpdate heals 1% of max per step, so the dummy
                // refills in 100 steps.
                setIFrames(100);
            }
        }
    }

    virtual public void S_Teleport(Vector3 destination)
    {
        pls.S_teleportQueue = destination;
        pls.S_isTeleporting = true;
    }

    public void S_SpawnHeadshotParticles()
    {
        if (headshotParticleSystem != null)
            headshotParticleSystem.Play();
    }

    public void S_Heal(float heal)
    {
        SetHealth(Mathf.Clamp(health.Value + heal, 0, maxHealth));
    }

    virtual public void FixedUpdate()
    {
        S_iframes--;

        if (!IsServerInitialized)
            return;

        S_combatTimer--; //significant only at or lower than 0

        if(entityName == "dummy")
        {
            if (S_iframes > 0)
                S_Heal(maxHealth * 0.01f);
            if (S_combatTimer < -200)
                S_Heal(maxHealth * 0.01f);
        }

        if (transform.position.y < -10) //if it falls off the map
        {
            // With maxHealth 100 this takes ten fixed steps to reach zero and respawn.
            S_Damage(10, this);
        }
    }

    public void LateUpdate()
    {
        i_health = health.Value;


        float newSliderNumber = health.Value / maxHealth;
        // Only a drop restarts the follow bar, from the old bar value to the new one; with speed
        // 1, x reaches 1 after a second and Lerp clamps beyond.
        if (newSliderNumber < healthBar.value) //easing
            lerp3_sliderCache = new Vector3(0, healthBar.value, newSliderNumber);

        lerp3_sliderCache.x += Time.deltaTime * healthBarSliderFollowSpeed;
        healthBarFollow.value = Mathf.Lerp(lerp3_sliderCache.y, lerp3_sliderCache.z, lerp3_sliderCache.x);
        healthBar.value = newSliderNumber;
        if (healthBarFill != null)
            if (S_iframes > 0)
                healthBarFill.color = Color.cyan;
            else
                healthBarFill.color = Color.red;
    }

    public void sendDamage(float prev, float next, bool asServer) //damage
    {
        // Passes the loss as a fraction of max: 100 to 75 with max 100 gives 0.25, and a heal
        // gives a negative value.
        pls.TakeDamage((prev - next) / maxHealth);
    }
}
