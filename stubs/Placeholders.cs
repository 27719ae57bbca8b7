// Stands in for namespaces that src/ imports but never uses: one empty placeholder type each.
namespace UnityEngine.VFX { internal static class Placeholder { } }
namespace UnityEngine.UIElements { internal static class Placeholder { } }
namespace UnityEngine.SceneManagement { internal static class Placeholder { } }
namespace FishNet.Serializing.Helping { internal static class Placeholder { } }
namespace FishNet.Object.Synchronizing.Internal { internal static class Placeholder { } }
namespace GameKit.Dependencies.Utilities { internal static class Placeholder { } }
namespace GameKit.Dependencies.Utilities.Types { internal static class Placeholder { } }
namespace GameKit.Dependencies.Utilities.Binding { public static class ByteArrayBinding { } }
