/*
 * Fires projectile bullets and drives a client-side recoil drift. A press fires once on semi-auto
 * guns and a hold fires repeatedly on full-auto ones; both go through FireGun. FireGun enforces
 * ammo and the tick cooldown. The authoritative side spawns its own bullet. The server relays the
 * shot to the other observers, whose copies of the bullet are told how much flight time they
 * missed.
 */
using System.Linq;
using FishNet.Managing.Timing;
using FishNet.Object;
using FishNet.Transporting;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class WEAPON_BasicProjectileWeapon : SERVER_WeaponScript
{
	// gun variables
	[Unity.VisualScripting.Serialize, Header("Projectile Weapon Settings")]
	public GameObject projectilePrefab;
	public float projectileMuzzleVelocity;

	public AudioClip SFX_FireClip;
	public float SFX_FireVolume = 0.5f;

	// spread clientside only, never sync (inaccuracy)
	[Unity.Collections.ReadOnly]
	public Vector2 spreadLerp = Vector2.zero;

	/// <summary>
	/// Runs once per physics step. The cooldown counts down by one per step, and the recoil target
	/// decays by wv_recoilControl. For example, with a factor of 0.9, a spreadLerp of (-1, 0)
	/// becomes (-0.9, 0), and spread then closes 2% of its remaining gap toward that value.
	/// </summary>
	public override void FixedUpdate()
	{
		base.FixedUpdate();

		attackDelayTicks--;

		spreadLerp *= wv_recoilControl;
		spread += 0.02f * (spreadLerp - spread);


	}

	protected override void FireMain()
	{
		if (!wv_isFullAuto)
		{
			FireGun();
		}
	}

	protected override void HeldMain()
	{
		if (wv_isFullAuto)
		{
			FireGun();
		}
	}

	protected virtual void FireGun()
	{
		// A shot is rejected with no ammo or while the cooldown is still positive. Otherwise the
		// cooldown is reset to wv_attackSpeed steps before anything else, so the same step cannot
		// fire twice.
		if (currentAmmo <= 0)
			return;
		if (attackDelayTicks > 0)
			return;


		attackDelayTicks = wv_attackSpeed;

		if (base.HasAuthority)
		{
			//create  and launch the projectile
			var bullet = Instantiate(projectilePrefab, tracerPos.position, transform.rotation)
				.GetComponent<PROJ_BasicProjectile>();
			bullet.source = source.escr;
			bullet.PreStart(
				(Quaternion.Euler(source.GetTotalRotation()) * Vector3.forward).normalized *
				source.weapon().GetComponent<WEAPON_BasicProjectileWeapon>().projectileMuzzleVelocity);

			SFX_MainAudioSource.PlayOneShot(
				SFX_FireClip,
				SFX_FireVolume * CLIENT_ClientSettingsScript.Instance.cv_globalVolume
			);

			// Recoil kicks the target by -wv_spread.y on x and by a random fraction of wv_spread.x
			// on y; spread then eases toward it in FixedUpdate.
			spreadLerp += new Vector2(
					-wv_spread.y,
					(source.GetSpreadRand()) * wv_spread.x
				);

		}

		// The server sends the shooter's precise tick so that receivers can tell how old the shot
		// is.
		if (IsServerInitialized)
			FireGunRPC(source.CurrentPreciseTick,(Quaternion.Euler(source.GetTotalRotation()) * Vector3.forward).normalized*projectileMuzzleVelocity);
	

		currentAmmo--;

	}

	/// <summary>
	/// ExcludeOwner keeps the shooter, who already spawned a bullet in FireGun, from spawning a
	/// second one.
	/// </summary>
	[ObserversRpc(ExcludeOwner = true)]
	protected virtual void FireGunRPC(PreciseTick pt,Vector3 velocity)
	{
		var bullet = Instantiate(projectilePrefab, tracerPos.position, transform.rotation)
			.GetComponent<PROJ_BasicProjectile>();
		bullet.source = source.escr;
		bullet.PreStart(velocity);

		SFX_MainAudioSource.PlayOneShot(
			SFX_FireClip,
			SFX_FireVolume * CLIENT_ClientSettingsScript.Instance.cv_globalVolume
		);



		spreadLerp += new Vector2(
			-wv_spread.y,
			(source.GetSpreadRand()) * wv_spread.x
		);

		// Elapsed time since the shot's tick is capped at sv_maxClientLatency, so a late message
		// cannot claim more missing flight time than that setting.
		bullet.missingTimeSeconds = Mathf.Min((float) TimeManager.TimePassed(pt, false),
			SERVER_settingsScript.Instance.sv_maxClientLatency.Value);

	}


	


}
