/*
 * A NetworkBehaviour whose OnStartServer override is empty and does nothing.
 */
using FishNet.Object;

public class DEV_ServerCameraScript : NetworkBehaviour
{
    public override void OnStartServer()
    {
        
    }
}
