/*
 * Holds the scene's free-for-all, blue and red spawn point lists, reachable through a static
 * Instance set on Awake.
 */
using System.Collections.Generic;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UIElements;

public class SERVER_MapScript : MonoBehaviour
{
    public static SERVER_MapScript Instance;
    public List<Transform> respawns_FFA;
    public List<Transform> respawns_BLUE;
    public List<Transform> respawns_RED;
    private void Awake()
    {
        Instance = this;
    }
}
