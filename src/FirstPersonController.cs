/*
 * Moves a rigidbody player with client-side prediction. The owner samples input every frame in
 * Update. On each network tick, TimeManagerTickEventHandler packs the latest sample into
 * MovementData and passes it to Replicate, which applies force, a jump impulse, camera pitch and
 * body yaw. After each tick the server snapshots the rigidbody in CreateReconcile, and clients
 * snap back to that state. The tick handlers are subscribed on network start and removed on stop.
 */
using FishNet.Object;
using FishNet.Object.Prediction;
using FishNet.Transporting;
using GameKit.Dependencies.Utilities;
using GameKit.Dependencies.Utilities.Types;
using UnityEngine;
using UnityEngine.InputSystem;

public sealed class FirstPersonController : NetworkBehaviour
{
	#region Private Serialized

	[SerializeField] private InputActionAsset inputActionAsset;

	#endregion

	#region Private

	/// <summary>
	///     Shortcut for movement action.
	/// </summary>
	private InputAction _horizontalAction;

	/// <summary>
	///     Shortcut for movement action.
	/// </summary>
	private InputAction _verticalAction;

	/// <summary>
	///     Shortcut for jump action.
	/// </summary>
	private InputAction _jumpAction;

	/// <summary>
	///     Shortcut for pitch action.
	/// </summary>
	private InputAction _pitchAction;

	/// <summary>
	///     Shortcut for yaw action.
	/// </summary>
	private InputAction _yawAction;

	/// <summary>
	///     PlayerController.
	/// </summary>
	private Rigidbody _rigidBody;

	/// <summary>
	///     Transform of the camera.
	/// </summary>
	private Transform _camera;

	/// <summary>
	///     Horizontal input which has best held replicated.
	/// </summary>
	private float _horizontal;

	/// <summary>
	///     Vertical input which has best held replicated.
	/// </summary>
	private float _vertical;

	/// <summary>
	///     Jump input which has best held replicated.
	/// </summary>
	private bool _jump;

	/// <summary>
	///     Pitch input which has best held replicated.
	/// </summary>
	private float _pitch;

	/// <summary>
	///     Yaw input which has best held replicated.
	/// </summary>
	private float _yaw;

	#endregion

	#region Replication

	/// <summary>
	/// Movement is applied as a continuous force of this magnitude once per tick, not as a fixed
	/// velocity.
	/// </summary>
	[SerializeField] private float movementSpeed;
	[SerializeField] private float jumpSpeed;
	/// <summary>
	/// The ground check is a sphere of feetRadius at the rigidbody position plus this offset, in
	/// world space, tested against groundLayers.
	/// </summary>
	[SerializeField] private Vector3 feetOffset;
	[SerializeField] private float feetRadius;
	[SerializeField] private LayerMask groundLayers;
	/// <summary>
	/// Both sensitivities scale the raw axis values once per tick in Replicate.
	/// </summary>
	[SerializeField] private float pitchSensitivity;
	[SerializeField] private float yawSensitivity;

	/// <summary>
	///     Values to send with replicate.
	/// </summary>
	public struct MovementData : IReplicateData
	{
		/// <summary>
		///     Horizontal.
		/// </summary>
		public readonly float Horizontal;

		/// <summary>
		///     Vertical.
		/// </summary>
		public readonly float Vertical;

		/// <summary>
		///     Jump.
		/// </summary>
		public readonly bool Jump;

		/// <summary>
		///     Pitch.
		/// </summary>
		public readonly float Pitch;

		/// <summary>
		///     Yaw.
		/// </summary>
		public readonly float Yaw;


		public MovementData(float horizontal, float vertical, bool jump, float pitch, float yaw)
		{
			// _tick is assigned because a struct constructor must initialise every field; the
			// framework supplies the real tick through SetTick.
			_tick = 0;
			Horizontal = horizontal;
			Vertical = vertical;
			Jump = jump;
			Pitch = pitch;
			Yaw = yaw;
		}

		public void Dispose()
		{
		}

		#region Required by framework.

		private uint _tick;

		public uint GetTick()
		{
			return _tick;
		}

		public void SetTick(uint value)
		{
			_tick = value;
		}

		#endregion
	}

	/// <summary>
	///     Data which may be sent during a reconcile.
	///     Values do not need to be serialized. The system will automatically handle this when run.
	/// </summary>
	public struct ReconciliationData : IReconcileData
	{
		public readonly Vector3 Position;
		public readonly Quaternion Rotation;
		public readonly Vector3 Velocity;
		public readonly Vector3 AngularVelocity;

		/// <summary>
		/// Holds only rigidbody state, so camera pitch is never corrected by a reconcile.
		/// </summary>
		public ReconciliationData(Vector3 position, Quaternion rotation, Vector3 velocity, Vector3 angularVelocity)
		{
			_tick = 0;
			Position = position;
			Rotation = rotation;
			Velocity = velocity;
			AngularVelocity = angularVelocity;
		}

		public void Dispose()
		{
		}

		#region Required by framework.

		private uint _tick;

		public uint GetTick()
		{
			return _tick;
		}

		public void SetTick(uint value)
		{
			_tick = value;
		}

		#endregion
	}

	/// <summary>
	///     Renderers hidden for the owning client.
	/// </summary>
	[SerializeField] private Renderer[] renderers;

	#endregion

	/// <summary>
	///     Called when the client or server starts, after initializing.
	/// </summary>
	public override void OnStartNetwork()
	{
		// Each action name must exist in inputActionAsset; FindAction returns null otherwise, and
		// the Enable calls below would throw.
		_horizontalAction = inputActionAsset.FindAction("Horizontal");
		_verticalAction = inputActionAsset.FindAction("Vertical");
		_jumpAction = inputActionAsset.FindAction("Jump");
		_pitchAction = inputActionAsset.FindAction("Pitch");
		_yawAction = inputActionAsset.FindAction("Yaw");

		_horizontalAction.Enable();
		_verticalAction.Enable();
		_jumpAction.Enable();
		_pitchAction.Enable();
		_yawAction.Enable();

		_rigidBody = GetComponent<Rigidbody>();
		// Finds only a direct child named exactly "Camera".
		_camera = transform.Find("Camera");

		// Unsubscribed in OnStopNetwork, so the handlers stop running once the object leaves the
		// network.
		TimeManager.OnTick += TimeManagerTickEventHandler;
		TimeManager.OnPostTick += TimeManagerPostTickEventHandler;
	}

	/// <summary>
	///     Called when the client or server stops, before deinitializing.
	/// </summary>
	public override void OnStopNetwork()
	{
		TimeManager.OnTick -= TimeManagerTickEventHandler;
		TimeManager.OnPostTick -= TimeManagerPostTickEventHandler;
	}

	/// <summary>
	///     Called after OnStartServer and OnOwnershipClient.
	/// </summary>
	public override void OnStartClient()
	{
		// Non-owners turn off this player's camera so that only the local player's camera renders.
		// The owner hides its own renderers so its body does not block the view.
		if (!IsOwner)
		{
			_camera.gameObject.SetActive(false);
			return;
		}

		foreach (Renderer render in renderers)
		{
			render.enabled = false;
		}
	}

	private void Update()
	{
		//Only update input if owner.
		if (!IsOwner)
			return;


		//Read actions the same regardless of runmode.
		_horizontal = _horizontalAction.ReadValue<float>();
		_vertical = _verticalAction.ReadValue<float>();

		// A jump is sampled only when the button is held and the feet sphere overlaps ground. The
		// tick handler reads whatever the most recent frame stored.
		_jump = _jumpAction.IsPressed() && Physics.CheckSphere(_rigidBody.position + feetOffset, feetRadius, groundLayers);
		_pitch = _pitchAction.ReadValue<float>();
		_yaw = _yawAction.ReadValue<float>();


		// Escape toggles between a locked hidden cursor and a free visible one.
		if (Keyboard.current.escapeKey.wasPressedThisFrame)
		{
			if (Cursor.lockState == CursorLockMode.Locked)
			{
				Cursor.lockState = CursorLockMode.None;
				Cursor.visible = true;
				return;
			}

			Cursor.lockState = CursorLockMode.Locked;
			Cursor.visible = false;
		}
	}

	/// <summary>
	/// Non-owners pass default, which lets the framework use the owner's received input instead of
	/// local input.
	/// </summary>
	private void TimeManagerTickEventHandler()
	{
		if (IsOwner)
		{
			var md = new MovementData(_horizontal, _vertical, _jump, _pitch, _yaw);
			Replicate(md);
		}
		else
		{
			Replicate(default);
		}
	}

	private void TimeManagerPostTickEventHandler()
	{
		// Only the server's rigidbody state is sent back as the reference for clients.
		if (!IsServerStarted)
			return;
		CreateReconcile();
	}


	/// <summary>
	///     Function which replicates. The data passed from the owner will be received here.
	/// </summary>
	[Replicate]
	private void Replicate(MovementData movementData, ReplicateState replicateState = ReplicateState.Invalid,
		Channel channel = Channel.Unreliable)
	{
	    Quaternion rot = _rigidBody.rotation;
		Vector3 right = rot * Vector3.right;
	    Vector3 forward =  rot * Vector3.forward;
	    // Normalising keeps diagonal input from being faster: horizontal 1 and vertical 1 give
	    // length √2, which becomes 1 times movementSpeed. Zero input normalises to zero, so no
	    // force is applied.
	    Vector3 direction = Vector3.Normalize(right * movementData.Horizontal + forward * movementData.Vertical) * movementSpeed;
	    _rigidBody.AddForce(direction);

	    if (movementData.Jump)
	      _rigidBody.AddForce(0f, jumpSpeed, 0f, ForceMode.Impulse);

	    Vector3 currentRotation = _camera.localEulerAngles;
		// localEulerAngles reports pitch in 0–360, so it is mapped to −180–180 before clamping.
		// For example, 350 becomes −10; a pitch input of 5 at sensitivity 1 gives −15, which is
		// within ±67.5 and is stored back as 345.
		var currentPitch = currentRotation.x > 180 ? currentRotation.x - 360 : currentRotation.x;
		currentPitch = Mathf.Clamp(currentPitch - movementData.Pitch * pitchSensitivity, -67.5f, 67.5f);
		currentRotation.x = currentPitch < 0 ? currentPitch + 360 : currentPitch;
	    _camera.localEulerAngles = currentRotation;
	    // Yaw turns the rigidbody itself about its local up axis, while pitch only tilts the
	    // camera.
	    _rigidBody.MoveRotation(_rigidBody.rotation * Quaternion.Euler(0, movementData.Yaw * yawSensitivity, 0));
	}


	/// <summary>
	///     Function which reconciles. The data sent by the server will be received here.
	/// </summary>
	[Reconcile]
	private void Reconcile(ReconciliationData reconciliationData, Channel channel = Channel.Unreliable)
	{
			// Position, rotation and both velocities are overwritten together so that replayed
			// ticks start from the server's exact physics state.
			_rigidBody.Move(reconciliationData.Position, reconciliationData.Rotation);
			_rigidBody.linearVelocity = reconciliationData.Velocity;
			_rigidBody.angularVelocity = reconciliationData.AngularVelocity;
	}


	public override void CreateReconcile()
	{
		var rd = new ReconciliationData(_rigidBody.position, _rigidBody.rotation,
			_rigidBody.linearVelocity, _rigidBody.angularVelocity);
		Reconcile(rd);
	}
}
