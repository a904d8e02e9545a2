// Namespaces that files of this project import but take nothing from. A namespace exists only
// with a type in it, so each gets one empty marker.
namespace BralaRel.Properties { internal static class NamespaceMarker { } }
namespace BralaRel.UI { internal static class NamespaceMarker { } }
namespace BralaRel.Views.Common { internal static class NamespaceMarker { } }
namespace BralaRel.Spec.Msg.WPF.Payment { internal static class NamespaceMarker { } }
namespace BralaRel.Spec.Msg.WCF { internal static class NamespaceMarker { } }
namespace ACT.Common.WPF { internal static class NamespaceMarker { } }
namespace TORLEVEXDonggle.Spec { internal static class NamespaceMarker { } }
