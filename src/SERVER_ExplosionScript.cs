using FishNet;
using FishNet.Managing.Timing;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Serialization;
using static GameKit.Dependencies.Utilities.Binding.ByteArrayBinding;

public class SERVER_ExplosionScript : MonoBehaviour
{
    public SERVER_EntityScript source; //the source of the explosion (it will apply modifiers to their motion etc, and send them feedback when they causde damage)
    public List<ParticleSystem> explosionParticles = new List<ParticleSystem>();
    public AudioClip explosionSound;
    public AudioSource explosionAudioSource;

    public float explosionSoundVolume = 0.5f;
    public Transform explosiveCollider;
    //This is a bunch of multipliers that change an explosion's self knockback, etc. they are equal to their base values, and should scale with the size of the explosion.
    [FormerlySerializedAs("explosionLength")]
    public float wv_explosionLength; //how long each explosion lasts
    [FormerlySerializedAs("explosionSize")]
    public float wv_explosionSize = 0.5f; //how big it is
    [FormerlySerializedAs("explosionWidthMultiplier")]
    public float wv_explosionWidthMultiplier;
    [FormerlySerializedAs("damage")]
    public float wv_damage; //the damage an explosion deals- if it hits another player
    [FormerlySerializedAs("selfDamage")]
    public float wv_selfDamage; //the damage dealt to the source of the explosion
    [FormerlySerializedAs("explosionKnockback")]
    public float wv_explosionKnockback; //the y velocity gain (in meters per second) that a player is knocked back. added to the other knockback
    public float wv_selfExplosionKnockback; //the y velocity gain that a player is knocked back by their own explosion. combines with the above if the player in question is the source


    public Vector3 sizeLerpXZ; //with the explosionLength multiplier, it changes the size of the thing


    private void Start()
    {
        foreach (var exp in explosionParticles)
        {
            var main = exp.main;
            main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            exp.transform.localScale *= wv_explosionSize; //scales with explosion size
            exp.transform.parent = null;
        }
        Explode();
    }

    private void FixedUpdate()
    {
        if (sizeLerpXZ.z > 1)
            Destroy(gameObject);

        if (sizeLerpXZ.z < 0)
            return;

        sizeLerpXZ.z += Time.fixedDeltaTime / wv_explosionLength;
        float size = sizeLerpXZ.z * wv_explosionWidthMultiplier;
        transform.localScale = new Vector3(size, size, size);
    }

    virtual protected void Explode()
    {
        foreach (var exp in explosionParticles)
        {
            exp.Play();
        }

        sizeLerpXZ = new Vector3(0, 1, 0);
        explosionAudioSource.PlayOneShot(explosionSound, explosionSoundVolume * CLIENT_ClientSettingsScript.Instance.cv_globalVolume);

        foreach (PLAYER_PlayerScript p in GameObject.FindGameObjectsWithTag("Player").Select(g => g.GetComponent<PLAYER_PlayerScript>()).ToList())
        {
            Vector3 center = transform.position;
            Vector3 target = p.transform.position - new Vector3(0, p.transform.localScale.y, 0);
            if (Vector3.Distance(p.transform.position, center) < wv_explosionSize || Vector3.Distance(target, center) < wv_explosionSize)
            {
                bool simulateIsSource = source.pls.recursivelyCheckIfTargetIsSource(p.transform);

                if (source.IsServerInitialized)
                {
                    simulateExplosion(0, transform.position, p , source, source.IsServerInitialized, wv_selfExplosionKnockback, wv_explosionKnockback, simulateIsSource);
                    p.escr.S_Damage(simulateIsSource ? wv_selfDamage : wv_damage, source);
                }
                else
                {
                    if (source.HasAuthority)
                    {
                        simulateExplosion(0, transform.position, p, source, source.IsServerInitialized, wv_selfExplosionKnockback, wv_explosionKnockback, simulateIsSource); // for responsiveness in explosive knockback on local client, since rollback doesnt work on explosive knockback yet
                    }

                    // add explosion to the cache
                    uint tick = source.pls.CurrentPreciseTick.Tick;
                    if (!source.pls.explosionCache.ContainsKey(tick))
                    {
                        source.pls.explosionCache.Add(tick, new List<PLAYER_PlayerScript.cacheExplosion>());
                    }
                    source.pls.explosionCache[tick].Add(new PLAYER_PlayerScript.cacheExplosion(0, transform.position, p, source, false, wv_selfExplosionKnockback, wv_explosionKnockback, simulateIsSource));
                }
            }
        }
    }

    public static void simulateExplosion(int type, Vector3 projectilePosition, PLAYER_PlayerScript target, SERVER_EntityScript source, bool doDamage, float selfKnockback, float knockback, bool isSource)
    {
        switch (type)
        {
            case 0: //basic generic explosion code (does no positional changing)
                Vector3 target_adjusted = target.transform.position - new Vector3(0, target.transform.localScale.y, 0) - projectilePosition; //semi playerrb.position

                if (target.isGrounded())
                {
                    target.transform.position = new Vector3(0, 0.3f, 0) + target.transform.position; //0.25f
                }
                float carriedKnockback = target.explosiveVelocity.magnitude * 0.6f;
                target.explosiveVelocity *= 0.5f;
                print(target.explosiveVelocity);
                target.explosiveVelocity += target_adjusted.normalized * ((isSource ? selfKnockback : knockback) + carriedKnockback);
                print(target.explosiveVelocity);
                print(selfKnockback);

                target.velocity.y *= 0.3f;
                break;
        }
    }
}
