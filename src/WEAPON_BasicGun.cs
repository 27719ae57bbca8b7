/*
 * A hitscan gun built on the weapon base. Each shot is gated by an attack delay, aims along the
 * player's view plus the current spread, and examines the nearest collider, retrying from the
 * muzzle if the camera ray finds no entity. On the server, the physics scene is rolled back to the
 * shooter's tick around the raycast and damage is applied. The server then tells other observers
 * to draw the tracer and play the shot, while recoil builds up in spreadLerp and decays on every
 * physics step.
 */
using FishNet.Component.ColliderRollback;
using FishNet.Connection;
using FishNet.Managing.Server;
using FishNet.Object;
using FishNet.Object.Synchronizing.Internal;
using System;
using Unity.Collections;
using Unity.VisualScripting;
using UnityEngine;


public class WEAPON_BasicGun : SERVER_WeaponScript
{
    [Header("Basic Gun Script")]
    [Serialize] public GameObject bullet;
    public AudioClip SFX_FireClip;
    public float inaccuracy;
    [ReadOnly] public Vector2 spreadLerp;

    public ParticleSystem
        PAS_onFire;

    public float SFX_FireVolume = 0.5f;

    public override void FixedUpdate()
    {
        base.FixedUpdate();
        attackDelayTicks--;
        // spreadLerp decays by wv_recoilControl each step, and spread moves 2% of the way toward
        // it; with 0.9, a spreadLerp of 1 falls to 0.9 and spread rises from 0 to 0.018.
        spreadLerp *= wv_recoilControl;
        spread += 0.02f * (spreadLerp - spread);
    }


    public int wv_maxRange = 50;

    public override void OnStartClient()
    {
        base.OnStartClient();
    }

    public float wv_damageBody = 10f;
    public float wv_damageHead = 15f;
    protected override void FireMain()
    {
        // Semi-automatic guns shoot on the press, full-automatic ones on every held tick; the
        // attack delay limits both.
        if (!wv_isFullAuto) FireGun();
    }
    protected override void HeldMain()
    {
        if (wv_isFullAuto) FireGun();
    }
    public virtual void FireGun()
    {
        if (attackDelayTicks > 0)
        {
            return;
        }
        // With a wv_attackSpeed of 5 and one decrement per physics step, shots are at least five
        // steps apart.
        attackDelayTicks = wv_attackSpeed;
        // The server rewinds colliders to the tick the shooter saw before raycasting, and Return
        // must follow so that later physics uses current positions.
        if (IsServerInitialized)
        {
            // rollback now
            RollbackManager.Rollback(source.CurrentPreciseTick, RollbackPhysicsType.Physics, IsOwner);
        }
        FireBulletRaycast();
        if (IsServerInitialized)
        {
            RollbackManager.Return();
        }
        // Recoil pitches the aim upward by wv_spread.y (a negative Euler x tilts forward up) and
        // yaws it by wv_spread.x scaled by source.GetSpreadRand().
        spreadLerp += new Vector2((-wv_spread.y), source.GetSpreadRand() * wv_spread.x);
        SFX_MainAudioSource.PlayOneShot(SFX_FireClip, SFX_FireVolume * CLIENT_ClientSettingsScript.Instance.cv_globalVolume); 
        if(PAS_onFire != null)
            PAS_onFire.Play();
    }


    public virtual void FireBulletRaycast(bool isDuplicate = false)
    {
        if (currentAmmo <= 0)
        {
            return;
        }
        GameObject newBullet = Instantiate(bullet);
        CLIENT_PRJ_Bullet tracer = newBullet.GetComponent<CLIENT_PRJ_Bullet>();

        // source.rotation plus spread, taken as Euler angles, turns forward into the shot
        // direction from the camera.
        Vector3 shotDirection = Quaternion.Euler(source.rotation + spread) * Vector3.forward;
        Ray ray = new Ray(source._camera.position, shotDirection);

        SERVER_EntityScript entity = PerformSingleRaycast(ray, out Vector3 hit, out Collider hitCollider);

        // If the camera ray finds no entity, a second ray starts one unit behind the muzzle and
        // heads toward that end point, catching targets between the muzzle and the camera line;
        // backface hits are enabled only for this ray.
        if (entity == null)
        {
            Physics.queriesHitBackfaces = true;
            Vector3 dir2 = Quaternion.LookRotation(hit - tracerPos.position, Vector3.up) * Vector3.forward;
            ray = new Ray(tracerPos.position - dir2, dir2);

            entity = PerformSingleRaycast(ray, out hit, out hitCollider);
            Physics.queriesHitBackfaces = false;
        }


        bool isHitValid = entity != null;
        if (isHitValid)
        {
            ProcessHit(entity, hitCollider, hit);
        }
        if (IsServerInitialized) //else is done on ObserversRPC but is ignored for owner because this hit processing already enqueues appropriately formatted hit to owner
        {
            syncBullet_RPC(hit, isDuplicate);
        }
        tracer.UpdatePositions(tracerPos.position, hit);
        // Duplicate shots still draw and sync a tracer but use no ammo.
        if(!isDuplicate)
            currentAmmo--;
    }

    private SERVER_EntityScript PerformSingleRaycast(Ray ray, out Vector3 hitPosition, out Collider hitCollider)
    {
        return SingleRaycastOneTarget(ray, out hitPosition, out hitCollider);
    }

    private SERVER_EntityScript SingleRaycastOneTarget(Ray ray, out Vector3 hitPosition, out Collider hitCollider)
    {
        Transform sourceTransform = source.transform;
        // This is the default end point for a miss: full range along the ray, measured from the
        // camera.
        hitPosition = source._camera.position + ray.direction * wv_maxRange;

        // Perform raycast
        RaycastHit[] hits = Physics.RaycastAll(ray, wv_maxRange, CLIENT_ClientManager.Instance.universalMask, QueryTriggerInteraction.Ignore);

        // Sort hits by distance
        Array.Sort(hits, (x, y) => x.distance.CompareTo(y.distance));

        // Only the nearest hit is examined, and a non-entity or self hit ends the shot there, so
        // walls and the shooter block it.
        foreach (RaycastHit hit in hits)
        {
            hitPosition = hit.point;
            hitCollider = hit.collider;

            // If hit is not a self-hit, return the appropriate data
            //colliderpos -> body(other) -> entity
            if (IsHitValid(hitCollider, sourceTransform))
            {
                // Hit boxes are children of an entity, so the entity component sits on the
                // collider's parent.
                return hitCollider.transform.parent.GetComponent<SERVER_EntityScript>();
            }
            break; //prevents shooting past person I hit
        }
        hitCollider = null;
        return null; // Return null if no valid hit was found
    }
    private void ProcessHit(SERVER_EntityScript targetEntity, Collider hitCollider, Vector3 hitPosition)
    {
        // A collider named HB_head takes head damage; damage is applied only on the server, while
        // headshot particles and hit feedback run on every caller.
        if (hitCollider.transform.name == "HB_head")
        {
            if (IsServerInitialized)
            {
                targetEntity.S_Damage(wv_damageHead, source.escr);
            }
            targetEntity.S_SpawnHeadshotParticles();
        }
        else
        {
            if (IsServerInitialized)
            {
                targetEntity.S_Damage(wv_damageBody, source.escr);
            }
        }
        onHitImmediate(hitPosition);
    }

    private bool IsHitValid(Collider hitCollider, Transform sourceTransform)
    {
        // A hit counts only if the collider's parent is not the shooter and carries an entity
        // component.
        if (hitCollider.transform.parent == null) return false;
        return hitCollider.transform.parent != sourceTransform &&
               hitCollider.transform.parent.GetComponent<SERVER_EntityScript>() != null;
    }
    [ObserversRpc(ExcludeOwner = true)]
    public virtual void syncBullet_RPC(Vector3 hitPos, bool isDupe = false)
    {
        // The host and the owner already produced this shot themselves, so they skip it.
        if (IsServerInitialized || IsOwner)
        {
            return;
        }
        GameObject newBullet = Instantiate(bullet);
        CLIENT_PRJ_Bullet tracer = newBullet.GetComponent<CLIENT_PRJ_Bullet>();
        tracer.UpdatePositions(tracerPos.position, hitPos);
        // Observers add only the vertical recoil, without the random sideways part.
        spreadLerp += new Vector2(-wv_spread.y, 0);
        if (!isDupe)
        {
            SFX_MainAudioSource.PlayOneShot(SFX_FireClip, SFX_FireVolume * CLIENT_ClientSettingsScript.Instance.cv_globalVolume); 
            if (PAS_onFire != null)
                PAS_onFire.Play();
        }
    }
}
