/*
 * Builds single components in empty scenes, without the full game scene, and checks each against
 * exact results. These cover a networked first-person controller, a dropdown sample, a per-step
 * print script, collider helpers, the bullet tracer and the settings store. Set writes private
 * serialized fields by reflection, so each component is configured as a scene file would configure
 * it. Body creates a box-collided object at a given x and layer and returns the requested
 * component, reusing one already added by the collider.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using FishNet.Connection;
using FishNet.Managing;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

public class ComponentTests : GameTest
{
    private static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);

    /// <summary>
    /// GetComponent comes first so that asking for BoxCollider returns the collider just added
    /// instead of adding a second one.
    /// </summary>
    private static T Body<T>(string name, float x, int layer = 0) where T : Component
    {
        var go = new GameObject(name) { layer = layer };
        go.transform.position = new Vector3(x, 0, 0);
        go.AddComponent<BoxCollider>();
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    /// <summary>
    /// Builds a player body with a child camera and a FirstPersonController, fills its private
    /// settings, and spawns it owned by the given connection. Ground detection checks only layer 3,
    /// which is the ground's layer in the test.
    /// </summary>
    private static GameObject FpsPlayer(NetworkManager nm, NetworkConnection owner, float x)
    {
        var go = new GameObject("Player");
        go.transform.position = new Vector3(x, 1, 0);
        go.AddComponent<Rigidbody>();
        go.AddComponent<BoxCollider>().size = new Vector3(1, 2, 1);
        var cam = new GameObject("Camera");
        cam.AddComponent<Camera>();
        cam.transform.SetParent(go.transform);
        var fpc = go.AddComponent<FirstPersonController>();
        Set(fpc, "inputActionAsset", InputActionAsset.FromJson(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "FirstPersonController.inputactions"))));
        Set(fpc, "movementSpeed", 60f);
        Set(fpc, "jumpSpeed", 5f);
        Set(fpc, "feetOffset", new Vector3(0, -1, 0));
        Set(fpc, "feetRadius", 0.05f);
        Set(fpc, "groundLayers", (LayerMask)(1 << 3));
        Set(fpc, "pitchSensitivity", 1f);
        Set(fpc, "yawSensitivity", 1f);
        Set(fpc, "renderers", new Renderer[] { go.AddComponent<Renderer>() });
        nm.ServerManager.Spawn(go, owner);
        return go;
    }

    [Fact]
    public void FirstPersonControllerMovesJumpsAndLooks()
    {
        var ground = new GameObject("Ground") { layer = 3 };
        ground.AddComponent<BoxCollider>().size = new Vector3(40, 1, 40);
        ground.transform.position = new Vector3(0, -0.5f, 0);
        var nm = new GameObject("NetworkManager").AddComponent<NetworkManager>();
        nm.ServerManager.StartConnection();
        nm.ClientManager.StartConnection();
        var me = FpsPlayer(nm, nm.ClientManager.Connection, 0);
        // The second player is owned by another connection, so it must show its renderer, disable
        // its camera and ignore local input.
        var other = FpsPlayer(nm, new NetworkConnection(5), 5);
        var rb = me.GetComponent<Rigidbody>();
        Transform cam = me.transform.Find("Camera");
        Assert.False(me.GetComponent<Renderer>().enabled);
        Assert.True(cam.gameObject.activeSelf);
        Assert.True(other.GetComponent<Renderer>().enabled);
        Assert.False(other.transform.Find("Camera").gameObject.activeSelf);

        Input.SetKey("w", true);
        Frames(3);
        Input.SetKey("w", false);
        // Three frames of w give a forward speed of 2 on the owned body, while the body owned by
        // another connection stays still.
        Assert.Equal(2f, rb.linearVelocity.z, 0.01f);
        Assert.Equal(0f, other.GetComponent<Rigidbody>().linearVelocity.z);

        Input.SetKey("space", true);
        Frames(20);
        Input.SetKey("space", false);
        // one impulse: the ground cancelled frame 1 gravity, feet leave the ground after the jump
        Assert.Equal(5f - 19 * 9.81f / 60, rb.linearVelocity.y, 0.01f);

        // Yaw and pitch sensitivity are 1, so 30 units give 30 degrees of yaw. Pitch 100 is
        // clamped to -67.5, shown as 292.5.
        Input.SetMouseMovement(30, 100);
        Frames(2);
        Assert.Equal(292.5f, cam.localEulerAngles.x, 0.01f);
        Assert.Equal(30f, rb.rotation.eulerAngles.y, 0.01f);
        // A large opposite movement clamps pitch to the other limit, +67.5.
        Input.SetMouseMovement(0, -1000);
        Frames(2);
        Assert.Equal(67.5f, cam.localEulerAngles.x, 0.01f);

        // Escape toggles the cursor lock: the first press locks and hides the cursor, and the
        // second press frees and shows it.
        Tap("escape");
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(Cursor.visible);
        Tap("escape");
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);
    }

    [Fact]
    public void DropdownSampleShowsTheSelection()
    {
        var go = new GameObject("Dropdowns");
        var sample = go.AddComponent<DropdownSample>();
        var text = go.AddComponent<TextMeshProUGUI>();
        var plain = new GameObject("A").AddComponent<TMP_Dropdown>();
        var placeholder = new GameObject("B").AddComponent<TMP_Dropdown>();
        Set(sample, "text", text);
        Set(sample, "dropdownWithoutPlaceholder", plain);
        Set(sample, "dropdownWithPlaceholder", placeholder);
        var button = go.AddComponent<Button>();
        button.onClick.AddListener(sample.OnButtonClick);
        // The dropdown with a placeholder keeps its default of 0, so the text lists 2 then 0.
        // Setting it to -1 counts as no selection and replaces the text with the error.
        plain.value = 2;
        button.onClick.Invoke();
        Assert.Equal("Selected values:\n2 - 0", text.text);
        placeholder.value = -1;
        button.onClick.Invoke();
        Assert.Equal("Error: Please make a selection", text.text);
    }

    [Fact]
    public void TestingScriptPrintsEachPhysicsStep()
    {
        new GameObject("Test").AddComponent<testingScript>();
        // Three frames run three physics steps, and each step prints one line.
        Assert.Equal(string.Concat(Enumerable.Repeat("abababababalaba" + Environment.NewLine, 3)), Logged(() => Frames(3)));
    }

    [Fact]
    public void ColliderHelpScript()
    {
        var onTrigger = Body<CLIENT_ColliderHelpScript>("Helper", 0);
        onTrigger.isTrigger = true;
        // Both helpers sit on the same collider. The loop switches it between trigger and solid
        // mode and expects the matching helper, and only that one, to list the overlapping body.
        var onCollision = onTrigger.gameObject.AddComponent<CLIENT_ColliderHelpScript>();
        var box = onTrigger.GetComponent<BoxCollider>();
        var body = Body<Rigidbody>("Body", 0.5f);
        body.useGravity = false;
        var bodyCollider = body.GetComponent<BoxCollider>();
        foreach (var (trigger, touched, other) in new[] { (true, onTrigger, onCollision), (false, onCollision, onTrigger) })
        {
            box.isTrigger = trigger;
            body.position = new Vector3(0.5f, 0, 0);
            Frames(1);
            Assert.Equal(new Collider[] { bodyCollider }, touched.colliders);
            Assert.Empty(other.colliders);
            // Moving the body away must clear the list on the next frame, so exits are tracked as
            // well as entries.
            body.position = new Vector3(10, 0, 0);
            Frames(1);
            Assert.Empty(touched.colliders);
        }
    }

    [Fact]
    public void ColliderForwardScript()
    {
        var hitbox = Body<SERVER_colliderForwardScript>("Hitbox", 0);
        hitbox.GetComponent<BoxCollider>().isTrigger = true;
        // The rigidbody on the trigger lets it receive overlap events from the static boxes.
        hitbox.gameObject.AddComponent<Rigidbody>().useGravity = false;
        hitbox.layerMask = 1 << 6;
        var inside = Body<BoxCollider>("Inside", 0.5f, 6);
        // Both boxes overlap the hitbox, but the layer mask 1 << 6 admits only the one on layer 6.
        Body<BoxCollider>("Outside", -0.5f, 7);
        Frames(1);
        Assert.Equal(new Collider[] { inside }, hitbox.hits);
        Assert.True(hitbox.hasHits());
        inside.transform.position = new Vector3(10, 0, 0);
        Frames(1);
        Assert.Empty(hitbox.hits);
        Assert.False(hitbox.hasHits());
    }

    [Fact]
    public void TracerLineAndLife()
    {
        var go = new GameObject("Tracer");
        var bullet = go.AddComponent<CLIENT_PRJ_Bullet>();
        bullet.lr = go.AddComponent<LineRenderer>();
        bullet.UpdatePositions(new Vector3(1, 2, 3), new Vector3(4, 5, 6));
        Assert.Equal(new Vector3(1, 2, 3), bullet.lr.GetPosition(0));
        Assert.Equal(new Vector3(4, 5, 6), bullet.lr.GetPosition(1));
        // A tracer still exists after 29 frames and is destroyed on the 30th.
        Frames(29);
        Assert.True(go != null);
        Frames(1);
        Assert.True(go == null);
    }

    [Fact]
    public void ClientSettingsReads()
    {
        // A stored ySens of 0 is treated as unset: the setting reads 1 and 1 is written back to
        // PlayerPrefs. A missing globalVolume is handled the same way.
        PlayerPrefs.SetFloat("xSens", 2.5f);
        PlayerPrefs.SetFloat("ySens", 0f);
        var settings = new GameObject("Settings").AddComponent<CLIENT_ClientSettingsScript>();
        Frames(1);
        Assert.Equal(2.5f, settings.cv_xSens);
        Assert.Equal(1f, settings.cv_ySens);
        Assert.Equal(1f, settings.cv_globalVolume);
        Assert.Equal(1f, PlayerPrefs.GetFloat("ySens"));
        Assert.Equal(1f, PlayerPrefs.GetFloat("globalVolume"));

        PlayerPrefs.SetInt("kept", 7);
        PlayerPrefs.SetString("name", "");
        // A missing int key returns 1 and stores it, while a stored int is returned unchanged.
        Assert.Equal(1, settings.i_getValue("count"));
        Assert.Equal(7, settings.i_getValue("kept"));
        // An empty string counts as unset and is replaced by baseString, both in the return value
        // and in PlayerPrefs. A non-empty value is returned as stored.
        Assert.Equal("baseString", settings.s_getValue("name"));
        Assert.Equal("baseString", PlayerPrefs.GetString("name"));
        PlayerPrefs.SetString("name", "ann");
        Assert.Equal("ann", settings.s_getValue("name"));
        Assert.Equal(1, PlayerPrefs.GetInt("count"));
    }
}
