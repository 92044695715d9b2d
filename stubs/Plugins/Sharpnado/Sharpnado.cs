// Namespace-only stand-ins for Sharpnado packages (not the real packages): the app `using`s these namespaces and uses nothing from them.
namespace Sharpnado.Shadows { internal static class NamespacePlaceholder { } }
namespace Sharpnado.Presentation.Forms.CustomViews { internal static class NamespacePlaceholder { } }
