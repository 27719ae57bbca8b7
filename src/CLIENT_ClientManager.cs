/*
 * This is the client-side hub that holds the local player reference and switches UI by game state
 * each frame: outside PLAY the weapon select screen shows, and during PLAY it hides and Escape
 * toggles the settings menu. Opening the menu unlocks the cursor and loads stored settings into
 * its controls. Closing it saves them back and relocks the cursor. Instance and Settings are
 * static and set in Awake.
 */
using System.Collections.Generic;
using FishNet.Object.Synchronizing;
using TMPro;
using UnityEngine.UI;
using Unity.Collections;
using UnityEngine;

public class CLIENT_ClientManager : MonoBehaviour
{
    [Unity.VisualScripting.Serialize]
    [Header("Gameplay Req. Fields")]
    [ReadOnly] public PLAYER_PlayerScript pls;

    public static CLIENT_ClientManager Instance;
    public static CLIENT_ClientSettingsScript Settings;
    
    public LayerMask universalMask;//global layermask
    public Image currentDamageIndicatorImage;
    
    public GameObject weaponSelectScreen;

    public GameObject settingsMenu; 
    
    [ReadOnly] public bool settingsMenuOpen;

    [ReadOnly] public string playerName = "guest";

    public List<SERVER_WeaponScript> gunsList = new List<SERVER_WeaponScript>();

    private void Awake() 
    {
        Instance = this;
        // Settings is looked up on this same GameObject, so a CLIENT_ClientSettingsScript must sit
        // beside this component for the menu toggle to work.
        Settings = GetComponent<CLIENT_ClientSettingsScript>();
    }

    public void Update()
    {
        // Until a SERVER_GameManagementScript exists, the weapon select screen is kept hidden and
        // nothing else in Update runs.
        if (SERVER_GameManagementScript.Instance == null)
        {
            weaponSelectScreen.SetActive(false);
            return;
        }
        //if weapon select determines which window to open (weapon select vs options menu)
        if (SERVER_GameManagementScript.Instance.currentGameState.Value == SERVER_GameManagementScript.GameState.PLAY)
        {
            weaponSelectScreen.SetActive(false);
            //game controls
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                SetSettingsMenuOpenState(!settingsMenuOpen);
            }

            if (Input.GetMouseButton(0) && !settingsMenuOpen) //regains control of curser, for players who have closed window, like alt tab out, etc.
            {
                Cursor.lockState = CursorLockMode.Locked;
            }
            
            return;
        }
        else //if gamestate = anything outside of play
        {
            weaponSelectScreen.SetActive(true);
            return;
        }
    }

    public void SetSettingsMenuOpenState(bool state = false)
    {
        settingsMenuOpen = state;

        if (settingsMenuOpen)
        {
            Cursor.lockState = CursorLockMode.None;

            settingsMenu.SetActive(true);
            
            Settings.LoadSettings();
        }
        else
        {
            Cursor.lockState = CursorLockMode.Locked;
            
            Settings.SaveSettings();
            
            settingsMenu.SetActive(false);
        }
    }
}
