/*
 * Base class for a networked weapon held by a player. On the client it finds its owning player,
 * registers itself in that player's weapon slot, and turns per-tick mouse button states into press
 * and hold events that subclasses override. Ammo and reloading are counted in physics ticks. A hit
 * feedback hook shows a marker and plays a sound for the owner only.
 */
using JetBrains.Annotations;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Connection;
using UnityEngine;
using Unity.Collections;

public class SERVER_WeaponScript : NetworkBehaviour
{
    /// <summary>
    /// These record whether each button was already down on the previous call, so the Fire methods
    /// run only on the press and the Held methods run on every call while the button stays down.
    /// </summary>
    [HideInInspector] public bool m1d;
    [HideInInspector] public bool m2d;
    [HideInInspector] public bool m3d;
    [HideInInspector] public PLAYER_PlayerScript source;
    [HideInInspector] public AudioSource SFX_MainAudioSource;
    public AudioClip SFX_GenericHitSound;


    public Vector3 pivotPosOnPlayer;
    public Vector3 pivotRotOnPlayer;

    public readonly SyncVar<int> slot = new SyncVar<int>();
    protected int attackDelayTicks;


    public int wv_magazineSize = 30;    [ReadOnly] public int currentAmmo;
    public bool wv_isFullAuto;
    public int wv_attackSpeed = 5;
    public int wv_reloadSpeed = 60; [ReadOnly] public int reloadDelayTicks; //read from server,written from player stats

    public Vector2 wv_spread;           [ReadOnly] public Vector2 spread;
    public float wv_recoilControl = 0.9f;

    public Transform tracerPos;
    public Sprite ammoType;

    public override void OnStartClient()
    {
        if(base.IsOwner && !base.IsServerInitialized)
        { //pov, cant use "source" variable before it gets initialized by server, just use te client
            source = CLIENT_ClientManager.Instance.pls; 
        }
        else
        {
            // Everywhere except the owning pure client, the player whose Owner equals this
            // weapon's Owner becomes source.
            PLAYER_PlayerScript[] plss = FindObjectsByType<PLAYER_PlayerScript>(FindObjectsSortMode.None);
            foreach (PLAYER_PlayerScript pl in plss)
            {
                if (pl.Owner == Owner)
                {
                    if (base.IsOwner && !base.IsServerInitialized) { CLIENT_ClientManager.Instance.pls.UpdateWeaponTransform(this); }
                    source = pl;
                }
            }

        }
        source.UpdateWeaponTransform(this);

        // Each client starts with a full magazine; ammo is a plain local field and is not
        // synchronised.
        currentAmmo = wv_magazineSize;

        // Slot values other than 0 and 1 register the weapon in neither field.
        switch(slot.Value)
        {
            case 0:
                source.weapon0 = this;
                break;
            case 1:
                source.weapon1 = this;
                break;

        }

        // All weapon sounds play through the player's child object named SFX_AudioSource.
        SFX_MainAudioSource = source.transform.Find("SFX_AudioSource").GetComponent<AudioSource>();
    }

    private void OnEnable()
    {
        // Starting with every button marked as held means a button that is already down when the
        // weapon is enabled must be released before a Fire method can run.
        m1d = m2d = m3d = true;
    }

    //client's methods
    public void evalMB0(bool state)
    {
        if (state)
        {
            // While the weapon is empty or reloading, a press starts or continues a reload and
            // returns before m1d is set, so neither fire method runs.
            if(currentAmmo <= 0 || reloadDelayTicks > 0) //out of ammo
            {
                Reload();
                return;
            }

            else if (!m1d)
            {
                FireMain();
            }
            HeldMain();
            m1d = true;
        }
        else 
        {
            
            m1d = false;
        }
    }
    virtual protected void FireMain() { }
    virtual protected void HeldMain() { }

    public void evalMB1(bool state)
    {
        if (state)
        {
            if (!m2d)
            {
                FireSec();
            }
            HeldSec();
            m2d = true;
        }
        else 
        {
            
            m2d = false;
        }
    }
    virtual protected void FireSec() { }
    virtual protected void HeldSec() { }

    public void evalMB2(bool state)
    {
        if (state)
        {
            if (!m3d)
            {
                FireThird();
            }
            HeldThird();
            m3d = true;
        }
        else 
        {
            m3d = false;
        }
    }
    virtual protected void FireThird() { }
    virtual protected void HeldThird() { }
    public void Reload()
    {
        // Does nothing on a full magazine or while a reload is already counting down, so repeated
        // calls never restart the timer.
        if(currentAmmo == wv_magazineSize)
        {
            return;
        }
        if(reloadDelayTicks > 0)
        {
            return;
        }
        reloadDelayTicks = wv_reloadSpeed;
    }
    public virtual void FixedUpdate()
    {
        // Counts down one per physics step, so a wv_reloadSpeed of 60 refills the magazine after
        // 60 steps; if the magazine is already full, the countdown is cleared at once.
        if (reloadDelayTicks > 0)
        {
            reloadDelayTicks--;
            if(currentAmmo == wv_magazineSize)
            {
                reloadDelayTicks = 0;
            }

            if(reloadDelayTicks == 0)
            {
                currentAmmo = wv_magazineSize;
            }
        }
    }

    public virtual void onHitImmediate(Vector3 hitPoint)
    {
        // Only the owning client shows the hit marker and plays the hit sound, at a tenth of the
        // global volume.
        if (!IsOwner) return;
        CLIENT_HitMarkerScript.Instance.TriggerHitMarkerBasic();
        SFX_MainAudioSource.PlayOneShot(SFX_GenericHitSound, 0.1f*CLIENT_ClientSettingsScript.Instance.cv_globalVolume);
    }

    protected virtual void onHitValidated(Vector3 hitPoint)
    {

    }
}
