/*
 * Runs match flow and kill scoring: a synced state switches between lobby and play, the server
 * spawns prefabs at its start and for each joining client, and a scoreboard is rebuilt every frame
 * from kills indexed by position in N_Players. Instance is set on server and client start so other
 * scripts reach it statically. Starting a game sets the state, calls each player's server start,
 * then an observers RPC for client start, and hides the main camera, kept in lobbycam so stopping
 * can show it again.
 */
using FishNet;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SERVER_GameManagementScript : NetworkBehaviour
{
    public readonly SyncVar<GameState> currentGameState = new SyncVar<GameState>();
    public enum GameState
    {
        LOBBY,
        PLAY,
        PAUSE
    };
    public static SERVER_GameManagementScript Instance;
    float lobby_cameraRotatePosition = 0f;
    [Unity.VisualScripting.Serialize]
    [Header("Lobby")]
    public float lobby_cameraRotateSpeed = .1f;
    public float lobby_cameraDistance = 20;

    public List<GameObject> spawnOnServerStart = new List<GameObject>();

    public List<GameObject> spawnOnClientStart = new List<GameObject>();

    public Camera lobbycam;
    

    public PLAYER_PlayerScript C_PlayerScr;
    public List<PLAYER_PlayerScript> N_Players;


    /// <summary>
    /// Holds 64 zeros from OnStartNetwork; kills[i] belongs to N_Players[i].
    /// </summary>
    public List<int> kills = new List<int>();

	public TMPro.TextMeshProUGUI scoreboard;
    public override void OnStartClient()
    {
        Instance = this;
        if (IsClientInitialized)
        {
            // Each client asks the server to spawn its per-client prefabs once it has started.
            onClientJoin(ClientManager.Connection);
        }
    }
	public override void OnStartNetwork()
	{
		for (int i = 0; i < 64; i++) // potential vulnerability
        {
            kills.Add(0);
        }
	}

	/// <summary>
	/// FishNet fills a trailing NetworkConnection parameter with the caller's connection, and
	/// RequireOwnership false lets any client call, so each prefab is spawned owned by the joining
	/// client.
	/// </summary>
	[ServerRpc(RequireOwnership = false)]
    public void onClientJoin(NetworkConnection nc = null)
    {
        foreach (var g in spawnOnClientStart)
        {
            var go = Instantiate(g, Vector3.zero, Quaternion.identity);
            ServerManager.Spawn(go, nc);
			// Placed after spawning at x equal to the current player count, so joiners stand 1 m
			// apart.
			go.transform.position = new Vector3(N_Players.Count, 0.5f, 0);
        }
    }
    override public void OnStartServer()
    {
        Instance = this;
        foreach (var g in spawnOnServerStart)
        {
            var go = Instantiate(g, Vector3.zero, Quaternion.identity);
            ServerManager.Spawn(go);
        }
    }
    private void SetGameState(GameState value) //sync local state change with the server
    {
        currentGameState.Value = value;
    }
    void Update()
    {
        if (IsServerInitialized || IsHostInitialized)
        {
            if (Input.GetKeyDown("o"))
            {
                StartGame();
            }
        }
        if (IsClientInitialized)
        {
            if (currentGameState.Value == GameState.LOBBY)
            {
                // Angle in radians; at speed 0.1 the camera circles the world origin at fixed
                // height in about 63 seconds (2π / 0.1) while looking at this object.
                lobby_cameraRotatePosition += lobby_cameraRotateSpeed * Time.deltaTime;
                if (Camera.main == null)
                    return;
                Camera.main.transform.position = new Vector3(Mathf.Cos(lobby_cameraRotatePosition) * lobby_cameraDistance, Camera.main.transform.position.y, Mathf.Sin(lobby_cameraRotatePosition) * lobby_cameraDistance);
                Camera.main.transform.LookAt(transform);
            }
        }

		var scoreboardText = "KILLS\n";
		for (var i = 0; i < N_Players.Count; i++)
		{
			scoreboardText += N_Players[i].Name.Value + " - " + kills[i] + "\n";
		}
		scoreboard.text = scoreboardText;
	}

    public void S_addKill(PLAYER_PlayerScript player)
    {
        for (int i = 0; i < N_Players.Count; i++)
        {
            // Matches by name, so every entry with that name gets the kill and its own RPC.
            if (N_Players[i].Name.Value == player.Name.Value)
            {
                kills[i] += 1;
                addScoreboardKill_RPC(i);
            }
        }
    }

    [ObserversRpc]
    public void addScoreboardKill_RPC(int index)
    {
        // The server already counted the kill in S_addKill, so this skip prevents a host from
        // counting it twice.
        if (IsServerInitialized)
            return;
        kills[index] += 1;
    }

    public void StartGame()
    {
        SetGameState(GameState.PLAY);
        foreach (var ply in N_Players)
            ply.S_startGame();
        startGameRpc();
        if(Camera.main != null)
        {
            // Camera.main finds only an active camera, so lobbycam is the one handle left for
            // stopGameRpc to turn it back on.
            lobbycam = Camera.main;
            Camera.main.gameObject.SetActive(false);
        }
    }

    [ObserversRpc]
    public void startGameRpc()
    {
        foreach (var ply in N_Players)
            ply.C_startGame();
        if (Camera.main != null)
        {
            lobbycam = Camera.main;
            Camera.main.gameObject.SetActive(false);
        }
    }


    public void StopGame()
    {
        SetGameState(GameState.LOBBY);
        stopGameRpc();
    }

    [ObserversRpc]
    public void stopGameRpc()
    {
        // Needs C_PlayerScr set and lobbycam assigned by an earlier start that found a main
        // camera.
        C_PlayerScr.stopGame();
        lobbycam.gameObject.SetActive(true);
    }

}
