// Stands in for the networking library: one process as host (server plus its own client), spawning, SyncVars, ticks and transports.
using System;
using System.Collections.Generic;
using System.Linq;
using FishNet.Component.ColliderRollback;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Managing.Client;
using FishNet.Managing.Server;
using FishNet.Managing.Timing;
using FishNet.Managing.Transporting;
using FishNet.Transporting;
using UnityEngine;

namespace FishNet
{
    public static class InstanceFinder
    {
        internal static NetworkManager NetworkManager;
        public static ServerManager ServerManager => NetworkManager.ServerManager;

        static InstanceFinder()
        {
            EngineHost.Ticking += () => NetworkManager?.TimeManager.RaiseTick(false);
            EngineHost.Ticked += () => NetworkManager?.TimeManager.RaiseTick(true);
            EngineHost.Resetting += () => NetworkManager = null;
        }
    }
}

namespace FishNet.Connection
{
    public class NetworkConnection
    {
        public int ClientId { get; }
        public bool IsValid => ClientId >= 0;
        public NetworkConnection(int clientId) => ClientId = clientId;
    }
}

namespace FishNet.Managing
{
    public class NetworkManager : MonoBehaviour
    {
        public ServerManager ServerManager { get; private set; }
        public ClientManager ClientManager { get; private set; }
        public TimeManager TimeManager { get; private set; }
        public TransportManager TransportManager { get; private set; }
        public RollbackManager RollbackManager { get; private set; }

        private void Awake()
        {
            ServerManager = new ServerManager(this);
            ClientManager = new ClientManager(this);
            TimeManager = new TimeManager(this);
            TransportManager = new TransportManager(this);
            RollbackManager = new RollbackManager();
            InstanceFinder.NetworkManager = this;
        }
    }
}

namespace FishNet.Managing.Server
{
    public class ServerManager
    {
        private readonly NetworkManager manager;
        internal readonly List<FishNet.Object.NetworkBehaviour> spawned = new List<FishNet.Object.NetworkBehaviour>();
        public bool Started { get; private set; }
        public event Action<NetworkConnection, RemoteConnectionStateArgs> OnRemoteConnectionState;

        internal ServerManager(NetworkManager manager) => this.manager = manager;

        /// Starts the server and spawns the network behaviours already in the scene, in scene order.
        public bool StartConnection()
        {
            if (Started) return true;
            Started = true;
            Debug.Log("Server started.");
            // No transport is opened here; only the scene's network behaviours are spawned. In
            // FishNet, starting the server also starts its transport.
            Spawn(UnityEngine.Object.FindObjectsByType<FishNet.Object.NetworkBehaviour>(FindObjectsSortMode.None), null);
            return true;
        }

        public void Spawn(GameObject go, NetworkConnection ownerConnection = null) =>
            Spawn(Engine.Hierarchy(go, false).OfType<FishNet.Object.NetworkBehaviour>().ToArray(), ownerConnection);

        private void Spawn(FishNet.Object.NetworkBehaviour[] behaviours, NetworkConnection ownerConnection)
        {
            ClientManager client = manager.ClientManager;
            foreach (var nb in behaviours.Where(b => !spawned.Contains(b)))
            {
                nb.Owner = ownerConnection ?? new NetworkConnection(-1);
                nb.IsServerInitialized = true;
                if (client.Connection != null) client.Initialize(nb);
                spawned.Add(nb);
            }
            foreach (var nb in behaviours) nb.OnStartNetwork();
            foreach (var nb in behaviours) nb.OnStartServer();
            if (client.Connection != null)
                foreach (var nb in behaviours) nb.OnStartClient();
        }

        /// Runs the stop callbacks of go's spawned network behaviours, then destroys go.
        public void Despawn(GameObject go)
        {
            var behaviours = Engine.Hierarchy(go, false).OfType<FishNet.Object.NetworkBehaviour>().Where(spawned.Contains).ToArray();
            foreach (var nb in behaviours) nb.OnStopServer();
            foreach (var nb in behaviours) nb.OnStopNetwork();
            spawned.RemoveAll(behaviours.Contains);
            UnityEngine.Object.Destroy(go);
        }

        internal void RaiseConnectionState(NetworkConnection connection, RemoteConnectionState state) =>
            OnRemoteConnectionState?.Invoke(connection, new RemoteConnectionStateArgs(state));
    }
}

namespace FishNet.Managing.Client
{
    public class ClientManager
    {
        private readonly NetworkManager manager;
        public bool Started { get; private set; }
        /// This process's client connection; null while no server in this process has taken it.
        public NetworkConnection Connection { get; private set; }

        internal ClientManager(NetworkManager manager) => this.manager = manager;

        /// <summary>
        /// This connects only to a server started in this same process. FishNet's client connects
        /// through its transport, which can reach a server in another process.
        /// </summary>
        public bool StartConnection()
        {
            Started = true;
            ServerManager server = manager.ServerManager;
            if (!server.Started)
            {
                Debug.Log("Client started; no server is reachable from this process.");
                return true;
            }
            Debug.Log("Client connected to the server in this process.");
            Connection = new NetworkConnection(0);
            server.RaiseConnectionState(Connection, RemoteConnectionState.Started);
            var spawnedSoFar = server.spawned.ToArray();
            foreach (var nb in spawnedSoFar) Initialize(nb);
            foreach (var nb in spawnedSoFar) nb.OnStartClient();
            return true;
        }

        public void StopConnection()
        {
            if (Connection != null) manager.ServerManager.RaiseConnectionState(Connection, RemoteConnectionState.Stopped);
            Started = false;
            Connection = null;
        }

        internal void Initialize(FishNet.Object.NetworkBehaviour nb)
        {
            nb.IsClientInitialized = true;
            nb.IsOwner = nb.Owner == Connection;
        }
    }
}

namespace FishNet.Managing.Timing
{
    public enum TickType { LocalTick, LastPacketTick }

    public struct PreciseTick
    {
        public uint Tick;
        public PreciseTick(uint tick) => Tick = tick;
    }

    public class TimeManager
    {
        private readonly NetworkManager manager;
        public uint Tick { get; private set; }
        /// <summary>
        /// The tick rate is fixed at 60 here, while in FishNet it is a setting of the TimeManager.
        /// </summary>
        public ushort TickRate => 60;
        public event Action OnTick, OnPostTick;

        internal TimeManager(NetworkManager manager) => this.manager = manager;

        internal void RaiseTick(bool post)
        {
            if (!manager.ServerManager.Started && !manager.ClientManager.Started) return;
            if (!post) OnTick?.Invoke();
            else
            {
                OnPostTick?.Invoke();
                Tick++;
            }
        }

        /// <summary>
        /// tickType is ignored and the current tick is always returned. In FishNet, LastPacketTick
        /// gives the tick of the last packet received.
        /// </summary>
        public PreciseTick GetPreciseTick(TickType tickType) => new PreciseTick(Tick);

        /// Seconds from that tick to now.
        public double TimePassed(PreciseTick preciseTick, bool allowNegative = true)
        {
            double seconds = ((double)Tick - preciseTick.Tick) / TickRate;
            return allowNegative ? seconds : Math.Max(0, seconds);
        }
    }
}

namespace FishNet.Managing.Transporting
{
    public class TransportManager
    {
        private readonly NetworkManager manager;
        internal TransportManager(NetworkManager manager) => this.manager = manager;
        public T GetTransport<T>() where T : Transport => manager.GetComponent<T>();
    }
}

namespace FishNet.Component.ColliderRollback
{
    public enum RollbackPhysicsType { Physics }

    /// In one process the shooter's tick is the current tick, so there is nothing to rewind.
    public class RollbackManager
    {
        /// <summary>
        /// This does nothing, unlike FishNet's RollbackManager, which moves colliders back to the
        /// given tick until Return restores them.
        /// </summary>
        public void Rollback(FishNet.Managing.Timing.PreciseTick preciseTick, RollbackPhysicsType physicsType, bool asOwner = false) { }
        public void Return() { }
    }
}

namespace FishNet.Object
{
    public class NetworkBehaviour : MonoBehaviour
    {
        public bool IsOwner { get; internal set; }
        public bool IsServerInitialized { get; internal set; }
        public bool IsClientInitialized { get; internal set; }
        public bool IsHostInitialized => IsServerInitialized && IsClientInitialized;
        public bool IsServerStarted => ServerManager.Started;
        public bool HasAuthority => IsOwner || IsServerInitialized && (Owner == null || !Owner.IsValid);
        public NetworkConnection Owner { get; internal set; }

        public ServerManager ServerManager => InstanceFinder.NetworkManager.ServerManager;
        public ClientManager ClientManager => InstanceFinder.NetworkManager.ClientManager;
        public TimeManager TimeManager => InstanceFinder.NetworkManager.TimeManager;
        public RollbackManager RollbackManager => InstanceFinder.NetworkManager.RollbackManager;

        public virtual void Awake() { }
        public virtual void OnStartNetwork() { }
        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopServer() { }
        public virtual void OnStopNetwork() { }
        public virtual void CreateReconcile() { }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership { get; set; } = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ObserversRpcAttribute : Attribute
    {
        public bool ExcludeOwner { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ReplicateAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ReconcileAttribute : Attribute { }
}

namespace FishNet.Object.Synchronizing
{
    public class SyncVar<T>
    {
        private T value;
        public event Action<T, T, bool> OnChange;

        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                T previous = this.value;
                this.value = value;
                // The change fires once, always with asServer true. In FishNet, clients get it
                // with asServer false.
                OnChange?.Invoke(previous, value, true);
            }
        }
    }
}

namespace FishNet.Object.Prediction
{
    public interface IReplicateData
    {
        uint GetTick();
        void SetTick(uint value);
        void Dispose();
    }

    public interface IReconcileData
    {
        uint GetTick();
        void SetTick(uint value);
        void Dispose();
    }

    public enum ReplicateState { Invalid, CurrentCreated, ReplayedCreated }
}

namespace FishNet.Transporting
{
    public enum Channel { Reliable, Unreliable }
    public enum RemoteConnectionState { Stopped, Started }

    public struct RemoteConnectionStateArgs
    {
        public RemoteConnectionState ConnectionState;
        public RemoteConnectionStateArgs(RemoteConnectionState state) => ConnectionState = state;
    }

    public class Transport : MonoBehaviour { }
}

namespace FishNet.Transporting.Tugboat
{
    public class Tugboat : Transport { }
}

namespace FishNet.Transporting.UTP
{
    public class FishyUnityTransport : Transport
    {
        public Unity.Services.Relay.Models.RelayServerData RelayServerData { get; private set; }
        public void SetRelayServerData(Unity.Services.Relay.Models.RelayServerData data) => RelayServerData = data;
    }
}

namespace FishNet.Transporting.Multipass
{
    public class Multipass : Transport
    {
        public Transport ClientTransport { get; private set; }
        public void SetClientTransport(Transport transport) => ClientTransport = transport;
    }
}
