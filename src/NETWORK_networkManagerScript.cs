/*
 * Publishes this component as a static Instance in Awake, so other scripts can reach its
 * GameObject's transport components.
 */
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;

public class NETWORK_networkManagerScript : MonoBehaviour
{
    public static NETWORK_networkManagerScript Instance;

    private void Awake()
    {
        Instance = this;
    }
}
