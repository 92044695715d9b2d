// Namespace-only stand-ins (not real packages): namespaces the app `using`s that no stand-in or served package declares; nothing is used from them.

// Acr.UserDialogs (bare `using Acr;`)
namespace Acr { internal static class NamespacePlaceholder { } }

// Rg.Plugins.Popup (PopupNavigationEventArgs lives here; the app uses nothing of it)
namespace Rg.Plugins.Popup.Events { internal static class NamespacePlaceholder { } }

// BarcodeScanner.XF: the package's types live in GoogleVisionBarCodeScanner
namespace BarcodeScanner.XF { internal static class NamespacePlaceholder { } }
namespace BarcodeScanner.Mobile { internal static class NamespacePlaceholder { } }

// Plugin.FacebookClient (pre-2.1 layout)
namespace Plugin.FacebookClient.Abstractions { internal static class NamespacePlaceholder { } }
namespace Plugin.FacebookClient.Helpers { internal static class NamespacePlaceholder { } }

// LeoJHarris.XForms.Plugin.EnhancedEntry
namespace LeoJHarris.FormsPlugin.Handlers { internal static class NamespacePlaceholder { } }

// Xamarin.FFImageLoading
namespace FFImageLoading.Extensions { internal static class NamespacePlaceholder { } }
namespace FFImageLoading.Transformations { internal static class NamespacePlaceholder { } }
namespace FFImageLoading.Helpers.Exif { internal static class NamespacePlaceholder { } }

// ConektaSDK
namespace ConektaSDK.Resources.Models.Orders { internal static class NamespacePlaceholder { } }

// Openpay.Xamarin
namespace Openpay.Data { internal static class NamespacePlaceholder { } }
namespace Openpay.Interfaces { internal static class NamespacePlaceholder { } }
namespace Openpay.Xamarin.Customers { internal static class NamespacePlaceholder { } }
namespace Openpay.Xamarin.Exceptions { internal static class NamespacePlaceholder { } }

// XamarinFastEntry.Behaviors: the package's type lives in XamarinFastEntrySample.FastEntry
namespace XamarinFastEntry { internal static class NamespacePlaceholder { } }
namespace XamarinFastEntry.Behaviors { internal static class NamespacePlaceholder { } }

// ZXing.Net.Mobile
namespace ZXing.Mobile { internal static class NamespacePlaceholder { } }

// Xamarin.Forms.Markup (XAML xmlns only)
namespace Xamarin.Forms.Markup { internal static class NamespacePlaceholder { } }

// Unknown origin: one file each, nothing attributable
namespace ServicesTB.Models { internal static class NamespacePlaceholder { } }
namespace ServicesTB.Responses.Carrito { internal static class NamespacePlaceholder { } }
namespace ServicesTB.Services { internal static class NamespacePlaceholder { } }
namespace ServicesTB.Singleton { internal static class NamespacePlaceholder { } }
namespace Synchro { internal static class NamespacePlaceholder { } }
namespace Telsalia.Correos_y_Direcciones { internal static class NamespacePlaceholder { } }
namespace TogglySkia { internal static class NamespacePlaceholder { } }
namespace WebServices { internal static class NamespacePlaceholder { } }
namespace MapsApiPlace.Services { internal static class NamespacePlaceholder { } }
