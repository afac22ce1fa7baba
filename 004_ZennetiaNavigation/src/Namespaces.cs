// Namespaces that the app's files import and that hold none of the types in this build yet.
// Each gets its first type when the class that belongs in it joins the build.
namespace Zennetia.Navigation.Abstractions { }
namespace Zennetia.Navigation.Analytics { }
namespace Zennetia.Navigation.Annotations { }
namespace Zennetia.Navigation.Announcer { }
namespace Zennetia.Navigation.Cancel { }
namespace Zennetia.Navigation.Commands.TelematicsSettingCommands { }
namespace Zennetia.Navigation.Components.Common.SmallTreeView { }
namespace Zennetia.Navigation.Controls { }
namespace Zennetia.Navigation.DependencyInjection { }
namespace Zennetia.Navigation.Events { }
namespace Zennetia.Navigation.Fx { }
namespace Zennetia.Navigation.Gis { }
namespace Zennetia.Navigation.Interaction { }
namespace Zennetia.Navigation.Native { }
namespace Zennetia.Navigation.Language { }
namespace Zennetia.Navigation.Maneuvers { }
namespace Zennetia.Navigation.Models { }
namespace Zennetia.Navigation.Properties { }
namespace Zennetia.Navigation.Reports { }
namespace Zennetia.Navigation.ServiceDependencies { }
namespace Zennetia.Navigation.Services { }
namespace Zennetia.Navigation.Services.Interfaces { }
namespace Zennetia.Navigation.Settings.Experiments { }
namespace Zennetia.Navigation.Survey { }
namespace Zennetia.Navigation.TDE.Nav { }
namespace Zennetia.Navigation.Utilities { }
namespace Zennetia.Navigation.Transitions { }
namespace Zennetia.Navigation.UI.Controls { }
namespace Zennetia.Navigation.GeogossticsSDK { }
namespace Zennetia.Navigation.Serialization { }
namespace Zennetia.Navigation.Xam { }
namespace Zennetia.Navigation.Requests { }
namespace Zennetia.Navigation.Map { }
// GeoBase's JSON serialization namespace, imported by a feedback view model; its classes join
// with 002's Serialization folder.
namespace Zennetia.GeoBase.Serialization { }
namespace Zennetia.Navigation.Util.Compatibility { }
namespace Zennetia.Navigation.Ui.Views { }
namespace ZennetiaRoadDataStreamingService.MapDataManager { }
// Imported by the map, guidance and search files; types join them as their classes come.
namespace Zennetia.Navigation.Common { }
namespace Zennetia.Navigation.PointToPointRoad { }
namespace Zennetia.Navigation.Controls.Views { }
namespace Zennetia.Navigation.Styles { }
namespace Zennetia.Navigation.Gen { }
namespace Zennetia.Navigation.Manager { }
namespace Zennetia.Navigation.Colors.Palettes { }
namespace Zennetia.Navigation.Mapping.Event { }
namespace Zennetia.GeoBase.Event { }
namespace Zennetia.GeoBase.InternalAPI.Searching { }
namespace Zennetia.Navigation.Event.Diagnostics { }
namespace Zennetia.Navigation.Helpers.Mixpanel { }
namespace Zennetia.Navigation.Moles { }
namespace Zennetia.Navigation.Parsing { }
namespace Zennetia.Navigation.Localisation { }
namespace Zennetia.Navigation.AppEvents { }
namespace Zennetia.Navigation.Comms.Http { }
namespace Zennetia.Navigation.Extensions { }
namespace Zennetia.Navigation.Extensions.Log { }
// A utility library the SVG code imports; nothing of it is used there.
namespace Mirabex.Util { }
namespace Zennetia.Navigation.NavigationDisplay { }
