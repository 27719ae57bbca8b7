// Stands in for the online sign-in and relay services (they cannot be reached here).
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Unity.Services.Relay.Models;

namespace Unity.Services.Core
{
    public static class UnityServices
    {
        /// <summary>
        /// This completes at once without initializing anything, unlike the Unity Services call.
        /// </summary>
        public static Task InitializeAsync() => Task.CompletedTask;
    }
}

namespace Unity.Services.Authentication
{
    public class AuthenticationService
    {
        public static AuthenticationService Instance { get; } = new AuthenticationService();
        public event Action SignedIn;
        public string PlayerId { get; private set; }

        // Signs in at once with a fresh player id.
        public Task SignInAnonymouslyAsync()
        {
            PlayerId = Guid.NewGuid().ToString("N");
            SignedIn?.Invoke();
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Relay.Models
{
    public class Allocation
    {
        public Guid AllocationId { get; }
        public Allocation(Guid id) { AllocationId = id; }
    }

    public class JoinAllocation
    {
        public Guid AllocationId { get; }
        public JoinAllocation(Guid id) { AllocationId = id; }
    }

    public class RelayServerData
    {
        public Guid AllocationId { get; }
        public string ConnectionType { get; }
        public RelayServerData(Guid id, string connectionType) { AllocationId = id; ConnectionType = connectionType; }
    }
}

namespace Unity.Services.Relay
{
    public class RelayServiceException : Exception
    {
        public RelayServiceException(string message) : base(message) { }
    }

    // Keeps "CODE allocationGuid" lines in one temp file, so other processes here can join.
    public class RelayService
    {
        public static RelayService Instance { get; } = new RelayService();
        static readonly string StorePath = Path.Combine(Path.GetTempPath(), "relay-allocations.txt");
        const string CodeChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        /// <summary>
        /// maxConnections is ignored and the allocation is only a fresh id. The Relay service
        /// reserves a relay server for that many connections.
        /// </summary>
        public Task<Allocation> CreateAllocationAsync(int maxConnections) =>
            Task.FromResult(new Allocation(Guid.NewGuid()));

        public Task<string> GetJoinCodeAsync(Guid allocationId)
        {
            char[] code = new char[6];
            for (int i = 0; i < code.Length; i++)
                code[i] = CodeChars[RandomNumberGenerator.GetInt32(CodeChars.Length)];
            string s = new string(code);
            File.AppendAllText(StorePath, s + " " + allocationId + Environment.NewLine);
            return Task.FromResult(s);
        }

        // Unknown, empty or null codes give a faulted task.
        public Task<JoinAllocation> JoinAllocationAsync(string joinCode)
        {
            if (!string.IsNullOrEmpty(joinCode) && File.Exists(StorePath))
            {
                foreach (string line in File.ReadAllLines(StorePath))
                {
                    string[] parts = line.Split(' ');
                    if (parts.Length == 2 && parts[0] == joinCode && Guid.TryParse(parts[1], out Guid id))
                        return Task.FromResult(new JoinAllocation(id));
                }
            }
            return Task.FromException<JoinAllocation>(new RelayServiceException("Unknown join code: '" + joinCode + "'"));
        }
    }

    public static class AllocationUtils
    {
        public static RelayServerData ToRelayServerData(Allocation a, string connectionType) =>
            new RelayServerData(a.AllocationId, connectionType);

        public static RelayServerData ToRelayServerData(JoinAllocation a, string connectionType) =>
            new RelayServerData(a.AllocationId, connectionType);
    }
}
