/*
 * Adds burst fire on top of the basic gun. With burst on, a trigger pull only arms a countdown of
 * physics steps (with it off, a pull fires one bullet).
 * FixedUpdate then fires one raycast bullet each time the countdown hits a multiple of the delay,
 * with server-side collider rollback around each shot, then adds recoil, sound and the fire
 * particle effect.
 */
using UnityEngine;

public class WEAPON_GunAlternateModesScript : WEAPON_BasicGun
{
	


	public BurstFire burstFireSettings;
	


	public override void FireGun()
	{
		if (attackDelayTicks > 0)
			return;
		attackDelayTicks = wv_attackSpeed;

		if (burstFireSettings.enabled)
		{
			// The countdown is set so bullets land at evenly spaced steps. With burstLength 3 and
			// a delay of 4, it starts at 8 and fires at 8, 4 and 0.
			burstFireSettings.CurrentBurstFireCount = (burstFireSettings.burstDelayBetweenBullets) * (burstFireSettings.burstLength-1);
		}
		else
		{
			fireTheBullet();
		}
	}

	

	public override void FixedUpdate()
	{
		base.FixedUpdate();

		// do burst

		if (burstFireSettings.enabled)
		{
			if (burstFireSettings.CurrentBurstFireCount < 0)
				return;
			// burstDelayBetweenBullets must be positive, because it is the divisor here.
			if (burstFireSettings.CurrentBurstFireCount % burstFireSettings.burstDelayBetweenBullets == 0)
			{
				fireTheBullet();
			}
			burstFireSettings.CurrentBurstFireCount--;
		}
	}

	private void fireTheBullet()
	{
		if (IsServerInitialized)
		{
			// On the server, colliders are rewound to the shooter's tick for the raycast and
			// restored right after, so hits match what the shooter saw.
			RollbackManager.Rollback(source.CurrentPreciseTick, FishNet.Component.ColliderRollback.RollbackPhysicsType.Physics, IsOwner);
		}

		FireBulletRaycast(false); //fire :)



		if (IsServerInitialized)
		{
			RollbackManager.Return();
		}
		//offset the spread angles towards the opposite of the cursor to give recoil
		spreadLerp += new Vector2(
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

[System.Serializable]
public class AltMode
{
	public bool enabled = false;
}

[System.Serializable]
public class BurstFire:AltMode
{
	public int burstLength;
	public int burstDelayBetweenBullets;
	/// <summary>
	/// Counts down once per physics step; a negative value means no burst is in progress.
	/// </summary>
	public int CurrentBurstFireCount = -1;


}
