/*
 * Grenade projectile that, on its first collision, spawns an explosion at the hit point, hands it
 * the projectile's source and destroys itself, while its child model spins for visuals.
 */
using FishNet.Object;
using Unity.VisualScripting;
using UnityEngine;



public class PROJ_GrenadeLauncher_GrenadeScript : PROJ_BasicProjectile
{
    public Transform child; //"graphical representation"
    public SERVER_ExplosionScript explosionObj; //exploooodsion
    bool expended = false;

    protected override void Start()
    {
        base.Start();
        // Requires source and its pls set before Start, so the grenade's collider never physically
        // hits its own shooter.
        Physics.IgnoreCollision(source.pls.headCollider, GetComponent<Collider>());
        Physics.IgnoreCollision(source.pls.bodyCollider, GetComponent<Collider>());
    }

    public bool recursivelyCheckIfTargetIsSource(Transform target)
    {
        if (target == null)
            return false;
        if (target == source.transform)
            return true;
        return recursivelyCheckIfTargetIsSource(target.parent);
    }
    protected override void OnCollide(Vector3 pos) //Runs when the projectile would be considered destroyed, and within it you should put explosions
    {
        base.OnCollide(pos);
        if (expended || !collisionsEnabled)
            return;

        // checkAhead calls OnCollide once per sweep hit, so this flag limits a grenade to one
        // explosion.
        expended = true;
        SERVER_ExplosionScript exp = Instantiate(explosionObj, pos, Quaternion.identity);
        Destroy(gameObject);

        // Unity defers the explosion's Start, so Explode still sees this source.
        exp.source = source;
    }
    public void LateUpdate()
    {
        child.Rotate(0, 800 * Time.deltaTime, 0);
    }
}
