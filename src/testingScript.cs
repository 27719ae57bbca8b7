/*
 * Prints a fixed message to the console on every physics step; Start and Update are empty.
 */
using FishNet.Object;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.VFX;

public class testingScript : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    private void FixedUpdate()
    {
        print("abababababalaba");
    }

}
