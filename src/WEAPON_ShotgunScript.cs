/*
 * Fires a shotgun volley of bulletCount raycast pellets in one trigger pull, inside a single
 * server-side collider rollback. Each pellet scatters randomly around the spread held at the time
 * of the shot. Recoil is then computed from that saved spread.
 */
using FishNet.Component.ColliderRollback;
using FishNet.Object;
using UnityEngine;

public class WEAPON_ShotgunScript : WEAPON_BasicGun
{
	[Unity.VisualScripting.Serialize, Header("Shotgun Script")]
	public int bulletCount;


	public override void FireGun()
	{
		if (attackDelayTicks > 0)
			return;
		attackDelayTicks = wv_attackSpeed;

		// The starting spread is kept so that each pellet scatters around the same centre rather
		// than compounding the previous pellet's offset.
		Vector2 initialSpread = spread;

		if (IsServerInitialized)
		{
			RollbackManager.Rollback(source.CurrentPreciseTick, RollbackPhysicsType.Physics, IsOwner);
		}

		for (int i = 0; i < bulletCount; i++)
		{
			// Halving each random draw (-1..1) keeps it centred on zero, within ±inaccuracy/2.
			spread = initialSpread + new Vector2(
										 (source.GetSpreadRand() * 0.5f) * inaccuracy,
										 (source.GetSpreadRand() * 0.5f) * inaccuracy
									 );

			// The argument is true for every pellet except the last.
			FireBulletRaycast(i != bulletCount - 1);
		}

		if (IsServerInitialized)
		{
			RollbackManager.Return();
		}
		spread = initialSpread;


		//offset the spread angles towards the opposite of the cursor to give recoil

		spreadLerp = initialSpread + new Vector2(
										 -wv_spread.y,
										 (source.GetSpreadRand()) * wv_spread.x
									 );


		SFX_MainAudioSource.PlayOneShot(
			SFX_FireClip,
			SFX_FireVolume * CLIENT_ClientSettingsScript.Instance.cv_globalVolume
		);


		if (PAS_onFire != null)
		{
			PAS_onFire.Play();
		}

	}
}
