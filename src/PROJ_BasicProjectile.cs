using FishNet.Managing;
using FishNet.Managing.Timing;
using FishNet.Object;
using FishNet.Object.Prediction;
using System.Linq;
using Unity.Collections;
using Unity.VisualScripting;
using UnityEngine;
using static GameKit.Dependencies.Utilities.Binding.ByteArrayBinding;

public class PROJ_BasicProjectile : MonoBehaviour
{
    //The source of the projectile- determines where velocity comes from, and what damage gets dealth once it despawns
    public SERVER_EntityScript source;
    [Serialize]
    [Header("Collisions")]
    public bool collisionsEnabled = true;
    public float colliderWidth = 0.5f;
    public LayerMask collisionMask; //Determines what the projectile considers a collider. Determines what gets damaged, and if you hit a wall or not
    [ReadOnly]
    public Vector3 currentVelocity; //it's velocity- calculated in the first three frames, and applies gravity after
    [HideInInspector]
    public PreciseTick _startTick;
    [HideInInspector]
    public float missingTimeSeconds;
    int life = 15 * 240;
    public float gravityScale = 1;
    protected int moveTicksPassed;
    int currentStep = 0;

    protected virtual void Start()
    {
        checkAhead(true);
    }

    public void Move()
    {
        life--;
        if (life <= 0)
        {
            Destroy(gameObject);
            return;
        }
        currentStep++;

        checkAhead();

        transform.position += currentVelocity / 60; //the next position is the current one + the velocity (converted to 60 hz units of meters/second, typescript) that should have passed
        transform.rotation = Quaternion.LookRotation(currentVelocity) * Quaternion.Euler(90, 0, 0); //rotates the projectile along its velocity

        currentVelocity += 0.01f * gravityScale * Vector3.down; //hopefully represents physics fuckery
        moveTicksPassed++;
    }
    int stepWhenExplosionOccured = 0;
    float _passedTime;
    public void PreStart(Vector3 velocity)
    {
        this.currentVelocity = velocity;
    }
    protected virtual void OnCollide(Vector3 pos) //Runs when the projectile would be considered destroyed, and within it you should put explosions
    {
        if (!collisionsEnabled)
            return;
    }
    
    public void checkAhead(bool reverse = false) //checks if there are any targets ahead, and damages them if there are.
    {
        foreach (var t in Physics.SphereCastAll(transform.position + (reverse ? currentVelocity.normalized * -1.5f : Vector3.zero), colliderWidth, currentVelocity.normalized, reverse ? 1.6f : currentVelocity.magnitude / 60, collisionMask))
        {
            if (!source.pls.recursivelyCheckIfTargetIsSource(t.transform))
                OnCollide(transform.position);
        }
    }
    private void FixedUpdate()
    {
        Move();
    }
}
