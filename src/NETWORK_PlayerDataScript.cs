/*
 * Keeps a server-side record per connected client, keyed by ClientId. Once the server starts, the
 * manager listens for remote connection state changes. It adds a PlayerData holding the connection
 * when a client starts and drops it when the client stops. PlayerData also has slots for the
 * player script and for kill and death counts.
 */
using System.Collections.Generic;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Transporting;
using UnityEngine;

[System.Serializable]
public class PlayerData
{
    public NetworkConnection Connection;
    public PLAYER_PlayerScript pls;
    public int kills;
    public int deaths;
}

public class NETWORK_PlayerDataManager : NetworkBehaviour
{
    private Dictionary<int, PlayerData> _players = new Dictionary<int, PlayerData>();

    public override void OnStartServer()
    {
        base.OnStartServer();
        ServerManager.OnRemoteConnectionState += HandleConnectionState;
    }

    private void HandleConnectionState(NetworkConnection conn, RemoteConnectionStateArgs state)
    {
        if (state.ConnectionState == RemoteConnectionState.Started)
        {
            AddPlayer(conn);
        }
        else if (state.ConnectionState == RemoteConnectionState.Stopped)
        {
            RemovePlayer(conn);
        }
    }

    private void AddPlayer(NetworkConnection conn)
    {
        int clientId = conn.ClientId;
        // A repeated Started event for the same ClientId keeps the existing entry.
        if (!_players.ContainsKey(clientId))
        {
            _players[clientId] = new PlayerData { Connection = conn };
        }
    }

    private void RemovePlayer(NetworkConnection conn)
    {
        int clientId = conn.ClientId;
        if (_players.ContainsKey(clientId))
        {
            _players.Remove(clientId);
        }
    }
}
