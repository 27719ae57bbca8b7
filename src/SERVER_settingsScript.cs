/*
 * Holds the movement and accuracy settings that the server shares with every client. The inspector
 * defaults are copied into FishNet SyncVars when the server starts, and clients read the
 * synchronised values through the static Instance. The private setters only write SyncVar values,
 * so they take effect only on the server, which is why RevertSettingsToDefault refuses to run
 * anywhere else. Two context-menu entries let the values be reset or logged from the editor.
 */
using FishNet.Managing;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;
using UnityEngine.Serialization;
using TMPro;

public class SERVER_settingsScript : NetworkBehaviour
{
    /// <summary>
    /// Set in OnStartNetwork, so it is assigned on the server and on every client once this object
    /// spawns; before that it is null.
    /// </summary>
    public static SERVER_settingsScript Instance;

    /// <summary>
    /// FormerlySerializedAs lets inspector values saved under the def_ names load into these
    /// fields.
    /// </summary>
    [FormerlySerializedAs("def_moveSpeed")]     public float defaultMoveSpeed;
    [FormerlySerializedAs("def_jumpForce")]     public float defaultJumpForce;
    [FormerlySerializedAs("def_gravityMult")]   public float defaultGravityMult;
    [FormerlySerializedAs("def_groundDrag")]    public float defaultGroundDrag;
    [FormerlySerializedAs("def_aerialDrag")]    public float defaultAerialDrag;

    [FormerlySerializedAs("def_groundedLayers")]
    public LayerMask defaultGroundedLayers;

    [FormerlySerializedAs("def_safeAccuracy")]
    public bool defaultSafeAccuracy;

    public readonly SyncVar<float> sv_moveSpeed = new SyncVar<float>();
    public readonly SyncVar<float> sv_jumpForce = new SyncVar<float>();
    public readonly SyncVar<float> sv_gravityMult = new SyncVar<float>();
    public readonly SyncVar<float> sv_groundDrag = new SyncVar<float>();
    public readonly SyncVar<float> sv_aerialDrag = new SyncVar<float>();
    public readonly SyncVar<float> sv_maxClientLatency = new SyncVar<float>(); 
    /// <summary>
    /// Copied into sv_maxClientLatency when the server starts, so 0.3 applies unless the inspector
    /// sets another value.
    /// </summary>
    public float defaultMaxClientLatency = 0.3f;
    public readonly SyncVar<LayerMask> sv_groundedLayers = new SyncVar<LayerMask>();
    public readonly SyncVar<bool> sv_safeAccuracy = new SyncVar<bool>();
    private void set_moveSpeed(float value)
    {
        this.sv_moveSpeed.Value = value;
    }
    private void set_jumpForce(float value)
    {
        this.sv_jumpForce.Value = value;
    }
    private void set_gravityMult(float value) 
    {
        this.sv_gravityMult.Value = value;
    }
    private void set_groundDrag(float value) 
    { 
        this.sv_groundDrag.Value = value;
    }
    private void set_aerialDrag(float value) 
    {
        this.sv_aerialDrag.Value = value; 
    }
    private void set_maxClientLatency(float value)
    {
        this.sv_maxClientLatency.Value = value; 
    }
    private void set_groundedLayers(LayerMask value)
    {
        this.sv_groundedLayers.Value = value;
    }
    private void set_safeAccuracy(bool value)
    {
        this.sv_safeAccuracy.Value = value; 
    }

    public override void OnStartNetwork()
    {
        Instance = this;
    }

    public override void OnStartServer()
    {
        RevertSettingsToDefault(); //set initial values
    }


    [ContextMenu("Set Server Variables")]
    public void RevertSettingsToDefault()
    {
        // Only the server may write SyncVars; on a client this logs a warning and leaves every
        // value as received.
        if (!IsServerInitialized)
        {
            Debug.LogWarning("Cannot set server variables from non-server!");
            return;
        }

        set_moveSpeed(defaultMoveSpeed);
        set_jumpForce(defaultJumpForce);
        set_gravityMult(defaultGravityMult);
        set_groundDrag(defaultGroundDrag);
        set_aerialDrag(defaultAerialDrag);
        set_maxClientLatency(defaultMaxClientLatency);
        set_groundedLayers(defaultGroundedLayers);
        set_safeAccuracy(defaultSafeAccuracy);
    }

    /// <summary>
    /// Logs the synchronised values to the console, one per line.
    /// </summary>
    [ContextMenu("Print Server Variables")]
    public void printSVs()
    {
        print(this.sv_moveSpeed.Value);
        print(this.sv_jumpForce.Value);
        print(this.sv_gravityMult.Value);
        print(this.sv_groundDrag.Value);
        print(this.sv_aerialDrag.Value);
        print(this.sv_groundedLayers.Value);
        print(this.sv_safeAccuracy.Value);
    }
}
