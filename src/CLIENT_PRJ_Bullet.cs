/*
 * A short-lived line-renderer tracer: UpdatePositions sets its two endpoints, and Update destroys
 * the object once life seconds (0.5 by default) have passed.
 */
using Unity.Collections;
using UnityEngine;

public class CLIENT_PRJ_Bullet : CLIENT_ProjectileScript
{
    public float life = 0.5f;
    public LineRenderer lr;

    [ReadOnly] public Vector3 spos;
    [ReadOnly] public Vector3 epos;
    
    
    
    public void UpdatePositions(Vector3 s, Vector3 e)
    {
        lr.SetPositions(new [] { s, e });
    }

    public void Update()
    {
        life -= Time.deltaTime;
        if (life <= 0)
        {
            Destroy(gameObject);
        }
    }
}
