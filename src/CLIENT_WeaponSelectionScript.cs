/// <summary>
/// On click, sets the local player's weapon slot: a host calls setWeapon directly, and a client
/// sends setWeapon_RPC.
/// </summary>
public class CLIENT_WeaponSelectionScript : UnityEngine.MonoBehaviour
{
    public int slot;
    public int ID;
    
    //set local player weapon in CLIENT
    public void whenClicked()
    {
        // The server check comes first, so a host never takes the RPC path.
        if (SERVER_GameManagementScript.Instance.IsServerInitialized)
        {
            CLIENT_ClientManager.Instance.pls.setWeapon(slot, ID);
        }
        else if (SERVER_GameManagementScript.Instance.IsClientInitialized)
        {
            CLIENT_ClientManager.Instance.pls.setWeapon_RPC(slot, ID);
        }
    }
    
}
