/*
 * Moves a target entity back and forth between two points on the server, while keeping the base
 * entity's per-step behaviour.
 */
using FishNet.Managing;
using FishNet.Object.Synchronizing;
using UnityEngine;

public class SERVER_TargetDummyScript : SERVER_EntityScript
{
    public Vector3 pos1;
    public Vector3 pos2;
    float time;
    public float speed;

    public override void FixedUpdate()
    {
        base.FixedUpdate();
        if (IsServerInitialized && speed != 0)
        {
            // time climbs from -1 to 1, and Abs folds that into a 1 to 0 to 1 sweep, so a speed of
            // 0.01 gives one round trip every 200 physics steps.
            time += speed;
            if (time > 1)
            {
                time = -1;
            }
            transform.position = Vector3.Lerp(pos1, pos2, Mathf.Abs(time));
        }
    }
}
