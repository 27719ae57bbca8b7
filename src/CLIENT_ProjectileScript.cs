using UnityEngine;

/// <summary>
/// Base type for client projectile visuals; no behaviour of its own.
/// </summary>
public class CLIENT_ProjectileScript : MonoBehaviour
{
    // Start is called before the first frame update
    void Start() {}

    // Update is called once per frame
    void Update() {}
}
