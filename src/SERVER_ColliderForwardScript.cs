using FishNet;
using FishNet.Object;
using FishNet.Object.Prediction;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;


public class SERVER_colliderForwardScript : NetworkBehaviour
{
    [ReadOnly]
    public List<Collider> hits = new List<Collider>(); //things the hitbox is colliding with.
    public LayerMask layerMask;
    void OnTriggerEnter(Collider other)
    {
        if (layerMask == (layerMask | (1 << other.gameObject.layer))) //if the other thing is in the layermask
        {
            hits.Add(other);
        }
    }
    void OnTriggerExit(Collider other)
    {
        if (layerMask == (layerMask | (1 << other.gameObject.layer))) //if the other thing is in the layermask
        {
            hits.Remove(other);
        }
    }
    public bool hasHits()
    {
        // A collider that is destroyed or disabled inside the trigger sends no exit event.
        hits.RemoveAll(c => c == null || !c.enabled || !c.gameObject.activeInHierarchy);
        return hits.Count > 0;
    }

}
