// Stands in for plug-ins the game only names in a `using`: their namespaces. A namespace exists in the
// assembly only with a type in it, so each holds an internal marker type.
namespace SmartLocalization { internal static class NamespaceMarker { } }
namespace Stores { internal static class NamespaceMarker { } }
namespace PathologicalGames { internal static class NamespaceMarker { } }
namespace MyCommonTypes { internal static class NamespaceMarker { } }
namespace Mkey { internal static class NamespaceMarker { } }
namespace MiniJSON { internal static class NamespaceMarker { } }
namespace InitScriptName { internal static class NamespaceMarker { } }
namespace GameStatistics { internal static class NamespaceMarker { } }
namespace DarkTonic.MasterAudio { internal static class NamespaceMarker { } }
namespace CnControls { internal static class NamespaceMarker { } }
namespace Poly_Nav { internal static class NamespaceMarker { } }
namespace DG.Tweening.Core { internal static class NamespaceMarker { } }
namespace DG.Tweening.Plugins.Options { internal static class NamespaceMarker { } }
