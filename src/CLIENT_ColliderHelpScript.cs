/*
 * Tracks which colliders are currently touching this object. isTrigger selects whether the trigger
 * callbacks or the collision callbacks feed the list, and the other pair is ignored.
 */
using System.Collections.Generic;
using UnityEngine;

public class CLIENT_ColliderHelpScript : MonoBehaviour
{
   public bool isTrigger;
   public List<Collider> colliders = new List<Collider>();

   private void OnTriggerEnter(Collider other)
   {
       if (isTrigger)
       {
           // Duplicate enter events add repeat entries, and each exit removes one.
           colliders.Add(other);
       }
   }

   private void OnTriggerExit(Collider other)
   {
       if (isTrigger)
       {
          colliders.Remove(other); 
       }
       
   }
   
   private void OnCollisionEnter(Collision other)
   {
       if (!isTrigger)
       {
           colliders.Add(other.collider);
       }
   }

   private void OnCollisionExit(Collision other)
   {
       if (!isTrigger)
       {
           colliders.Remove(other.collider);
       }
   }
}
