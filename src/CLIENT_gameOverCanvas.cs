/*
 * A MonoBehaviour whose OnEnable hook is empty, so enabling it does nothing.
 */
using UnityEngine;

public class CLIENT_gameOverCanvas : MonoBehaviour
{
    private void OnEnable()
    {
    }
}
