/*
 * Runs the menu's online start flow. Start collects the Tugboat, FishyUnityTransport and Multipass
 * components from the network manager object, begins Unity Services sign-in, fills in a random
 * guest name and wires up the buttons. Hosting creates a Relay allocation, shows its join code and
 * starts the server and a local client; joining redeems a code and starts a client. Both paths
 * point Multipass at the Unity transport first and hide the menu, which comes back only if the
 * Relay call throws.
 */
using System.Threading.Tasks;
using TMPro;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Relay;
using Unity.Services.Relay.Models;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Unity.Collections;
using Random = UnityEngine.Random;

public class networkButtonScript : MonoBehaviour
{
    [SerializeField] private GameObject optionsHider;
    
    [SerializeField] Button onlineHostButton;
    [SerializeField] Button onlineClientButton;

    [SerializeField] TMP_InputField nameField;

    [SerializeField] TMP_InputField codeField;
    [SerializeField] GameObject codeDisplayParent;
    [SerializeField]TextMeshProUGUI codeDisplay;

    [SerializeField] private GameObject codeObfuscator;
    [SerializeField] private Button toggleCodeDisplay;
    
    
    [ReadOnly] public FishNet.Transporting.Tugboat.Tugboat t;
    [ReadOnly] public FishNet.Transporting.UTP.FishyUnityTransport f;
    [ReadOnly] public FishNet.Transporting.Multipass.Multipass m;
    [ReadOnly] public FishNet.Managing.NetworkManager _networkManager;

    public static networkButtonScript Instance;
    public bool disableStartButton = false;
    
    private void Start()
    {
         if (NETWORK_networkManagerScript.Instance.TryGetComponent(out FishNet.Transporting.Tugboat.Tugboat tugboat)) 
        {
            t = tugboat;
        }
        else
        {
            Debug.LogError("No tugboat :(");
        }
        
        if (NETWORK_networkManagerScript.Instance.TryGetComponent(out FishNet.Transporting.UTP.FishyUnityTransport fishyUnityTransport)) 
        {
            f = fishyUnityTransport;
        }
        else
        {
            Debug.LogError("No fishy :(");
        }
        
        if (NETWORK_networkManagerScript.Instance.TryGetComponent(out FishNet.Transporting.Multipass.Multipass multi))
        {
            m = multi;
            // Tugboat is the initial client transport; the host and join buttons swap in the Unity
            // transport before connecting.
            multi.SetClientTransport(t);
        }
        else
        {
            Debug.LogError("No multipass :(");
        }
        
        
        // This call is not awaited, so Start continues while sign-in runs in the background.
        establishConnection();

        Instance = this;
        
        // Random.Range with ints excludes the upper bound, so names run from guest-0 to guest-998.
        nameField.text = "guest-"+Random.Range(0,999).ToString();
        
        
        onlineHostButton.onClick.AddListener(() =>
        {
            multi.SetClientTransport(f);
            CLIENT_ClientManager.Instance.playerName = nameField.text;
            Task starting = null;
            // While disableStartButton is set, repeat clicks start nothing, and
            // showNetworkButtonsIfFailed then receives null and does nothing.
            if (!disableStartButton)
            {
                starting = createRelay();
            }
            disableStartButton = true;
            hideNetworkButtons();
            showNetworkButtonsIfFailed(starting);
        });

        onlineClientButton.onClick.AddListener(() =>
        {
            multi.SetClientTransport(f);
            CLIENT_ClientManager.Instance.playerName = nameField.text;
            Task starting = null;
            if (!disableStartButton)
            {
                 starting = joinServer(codeField.text);
            }
            disableStartButton = true;
            hideNetworkButtons();
            showNetworkButtonsIfFailed(starting);
        });

        toggleCodeDisplay.onClick.AddListener(() =>
        {
            // Each press toggles the paired object, using its current hierarchy-active state.
            codeObfuscator.SetActive(!codeObfuscator.activeInHierarchy);
        });
    }

    private async void establishConnection()
    {
        await UnityServices.InitializeAsync();

        AuthenticationService.Instance.SignedIn += () =>
        {
            Debug.Log($"Signed in to relay at ID: {AuthenticationService.Instance.PlayerId}");
        };
        
        await AuthenticationService.Instance.SignInAnonymouslyAsync();
        // optionsHider is deactivated only after anonymous sign-in completes; if sign-in throws,
        // it stays active.
        optionsHider.SetActive(false);

    }

    private async Task<string> createRelay()
    {
        // 31 is the maximum number of connections the allocation accepts besides the host.
        Allocation _allocation = await RelayService.Instance.CreateAllocationAsync(31);

        // The Relay data must be on the transport before the server starts, and "dtls" selects an
        // encrypted connection.
        _networkManager.TransportManager.GetTransport<FishNet.Transporting.UTP.FishyUnityTransport>().SetRelayServerData(AllocationUtils.ToRelayServerData(_allocation,"dtls"));

        string code = await RelayService.Instance.GetJoinCodeAsync(_allocation.AllocationId);
        print("join at: " + code);
        codeDisplay.text = code;
        codeDisplayParent.SetActive(true);


        // The local client starts only if the server did; otherwise the method returns null
        // instead of the code.
        if (_networkManager.ServerManager.StartConnection())
        {
            _networkManager.ClientManager.StartConnection();
            return code;
        }

        return null;
    }

    private async Task<bool> joinServer(string joinCode)
    {
        print("Joining server: " + joinCode);
        JoinAllocation _allocation = await RelayService.Instance.JoinAllocationAsync(joinCode);
        
        _networkManager.TransportManager.GetTransport<FishNet.Transporting.UTP.FishyUnityTransport>().SetRelayServerData(AllocationUtils.ToRelayServerData(_allocation,"dtls"));

        // Returns the result of starting the client, or false for an empty code.
        if (!string.IsNullOrEmpty(joinCode))
        {
            return _networkManager.ClientManager.StartConnection();
        }

        return false;
    }

    public void hideNetworkButtons()
    {
        // Async methods keep running while this object is inactive, so showNetworkButtonsIfFailed
        // can still reactivate it.
        gameObject.SetActive(false);
    }

    /// <summary>
    /// A failed relay allocation or join is logged and brings the buttons back for another try.
    /// </summary>
    private async void showNetworkButtonsIfFailed(Task starting)
    {
        try
        {
            // A false or null result from the start task does not count as a failure; only a
            // RelayServiceException restores the buttons.
            if (starting != null)
                await starting;
        }
        catch (RelayServiceException e)
        {
            Debug.LogError(e.Message);
            // Clearing the flag lets the next click start a new attempt.
            disableStartButton = false;
            gameObject.SetActive(true);
        }
    }
    
}
