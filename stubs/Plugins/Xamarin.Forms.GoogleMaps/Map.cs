// Stand-in for Xamarin.Forms.GoogleMaps 3.x (not the real package): the Map view, its overlays, camera and events (nothing is drawn; Send* helpers stand for the user's touches).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Xamarin.Forms.GoogleMaps
{
    public enum MapType { Street, Satellite, Hybrid, Terrain, None }

    public enum AnimationStatus { Canceled, Finished }

    public sealed class PinClickedEventArgs : EventArgs
    {
        internal PinClickedEventArgs(Pin pin) => Pin = pin;
        public Pin Pin { get; }
        public bool Handled { get; set; }
    }

    public sealed class SelectedPinChangedEventArgs : EventArgs
    {
        internal SelectedPinChangedEventArgs(Pin selectedPin) => SelectedPin = selectedPin;
        public Pin SelectedPin { get; }
    }

    public sealed class PinDragEventArgs : EventArgs
    {
        internal PinDragEventArgs(Pin pin) => Pin = pin;
        public Pin Pin { get; }
    }

    public sealed class MapClickedEventArgs : EventArgs
    {
        internal MapClickedEventArgs(Position point) => Point = point;
        public Position Point { get; }
    }

    public sealed class MapLongClickedEventArgs : EventArgs
    {
        internal MapLongClickedEventArgs(Position point) => Point = point;
        public Position Point { get; }
    }

    public sealed class CameraChangedEventArgs : EventArgs
    {
        internal CameraChangedEventArgs(CameraPosition position) => Position = position;
        public CameraPosition Position { get; }
    }

    public sealed class CameraMovingEventArgs : EventArgs
    {
        internal CameraMovingEventArgs(CameraPosition position) => Position = position;
        public CameraPosition Position { get; }
    }

    public sealed class CameraIdledEventArgs : EventArgs
    {
        internal CameraIdledEventArgs(CameraPosition position) => Position = position;
        public CameraPosition Position { get; }
    }

    public class Map : View
    {
        public static readonly BindableProperty MapTypeProperty =
            BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);

        public static readonly BindableProperty IsShowingUserProperty =
            BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);

        public static readonly BindableProperty MyLocationEnabledProperty =
            BindableProperty.Create(nameof(MyLocationEnabled), typeof(bool), typeof(Map), false);

        public static readonly BindableProperty HasScrollEnabledProperty =
            BindableProperty.Create(nameof(HasScrollEnabled), typeof(bool), typeof(Map), true);

        public static readonly BindableProperty HasZoomEnabledProperty =
            BindableProperty.Create(nameof(HasZoomEnabled), typeof(bool), typeof(Map), true);

        public static readonly BindableProperty HasRotationEnabledProperty =
            BindableProperty.Create(nameof(HasRotationEnabled), typeof(bool), typeof(Map), true);

        public static readonly BindableProperty IsTrafficEnabledProperty =
            BindableProperty.Create(nameof(IsTrafficEnabled), typeof(bool), typeof(Map), false);

        public static readonly BindableProperty SelectedPinProperty =
            BindableProperty.Create(nameof(SelectedPin), typeof(Pin), typeof(Map), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((Map)b).SelectedPinChanged?.Invoke(b, new SelectedPinChangedEventArgs((Pin)n)));

        public static readonly BindableProperty InitialCameraUpdateProperty =
            BindableProperty.Create(nameof(InitialCameraUpdate), typeof(CameraUpdate), typeof(Map),
                CameraUpdateFactory.NewPositionZoom(new Position(41.89, 12.49), 10),
                propertyChanged: (b, o, n) => ((Map)b).ApplyInitialCamera((CameraUpdate)n));

        public static readonly BindableProperty CameraPositionProperty =
            BindableProperty.Create(nameof(CameraPosition), typeof(CameraPosition), typeof(Map), null);

        public static readonly BindableProperty VisibleRegionProperty =
            BindableProperty.Create(nameof(VisibleRegion), typeof(MapSpan), typeof(Map), null);

        /// <summary>
        /// Adding to these collections checks nothing in this stub, while the real Map throws
        /// ArgumentException when a pin without a Label, a polyline with fewer than two positions
        /// or a polygon with fewer than three is added.
        /// </summary>
        readonly ObservableCollection<Pin> pins = new ObservableCollection<Pin>();
        readonly ObservableCollection<Polyline> polylines = new ObservableCollection<Polyline>();
        readonly ObservableCollection<Polygon> polygons = new ObservableCollection<Polygon>();
        readonly ObservableCollection<Circle> circles = new ObservableCollection<Circle>();
        bool cameraMoved;

        public event EventHandler<PinClickedEventArgs> PinClicked;
        public event EventHandler<SelectedPinChangedEventArgs> SelectedPinChanged;
        public event EventHandler<PinDragEventArgs> PinDragStart;
        public event EventHandler<PinDragEventArgs> PinDragEnd;
        public event EventHandler<PinDragEventArgs> PinDragging;
        public event EventHandler<MapClickedEventArgs> MapClicked;
        public event EventHandler<MapLongClickedEventArgs> MapLongClicked;
        public event EventHandler<CameraChangedEventArgs> CameraChanged;
        public event EventHandler<CameraMovingEventArgs> CameraMoving;
        public event EventHandler<CameraIdledEventArgs> CameraIdled;

        public Map()
        {
            ApplyInitialCamera(InitialCameraUpdate);
        }

        public Map(MapSpan region) : this()
        {
            MoveToRegion(region, false);
        }

        public MapType MapType { get => (MapType)GetValue(MapTypeProperty); set => SetValue(MapTypeProperty, value); }

        [Obsolete("Please use Map.MyLocationEnabled and Map.UiSettings.MyLocationButtonEnabled instead of this")]
        public bool IsShowingUser { get => (bool)GetValue(IsShowingUserProperty); set => SetValue(IsShowingUserProperty, value); }

        public bool MyLocationEnabled { get => (bool)GetValue(MyLocationEnabledProperty); set => SetValue(MyLocationEnabledProperty, value); }
        public bool HasScrollEnabled { get => (bool)GetValue(HasScrollEnabledProperty); set => SetValue(HasScrollEnabledProperty, value); }
        public bool HasZoomEnabled { get => (bool)GetValue(HasZoomEnabledProperty); set => SetValue(HasZoomEnabledProperty, value); }
        public bool HasRotationEnabled { get => (bool)GetValue(HasRotationEnabledProperty); set => SetValue(HasRotationEnabledProperty, value); }
        public bool IsTrafficEnabled { get => (bool)GetValue(IsTrafficEnabledProperty); set => SetValue(IsTrafficEnabledProperty, value); }
        public Pin SelectedPin { get => (Pin)GetValue(SelectedPinProperty); set => SetValue(SelectedPinProperty, value); }
        public CameraUpdate InitialCameraUpdate { get => (CameraUpdate)GetValue(InitialCameraUpdateProperty); set => SetValue(InitialCameraUpdateProperty, value); }
        public CameraPosition CameraPosition { get => (CameraPosition)GetValue(CameraPositionProperty); private set => SetValue(CameraPositionProperty, value); }
        public MapSpan VisibleRegion { get => (MapSpan)GetValue(VisibleRegionProperty); private set => SetValue(VisibleRegionProperty, value); }

        public IList<Pin> Pins => pins;
        public IList<Polyline> Polylines => polylines;
        public IList<Polygon> Polygons => polygons;
        public IList<Circle> Circles => circles;
        public UiSettings UiSettings { get; } = new UiSettings();

        void ApplyInitialCamera(CameraUpdate update)
        {
            if (update == null || cameraMoved) return;
            var camera = update.Apply(CameraPosition);
            CameraPosition = camera;
            VisibleRegion = camera.ToSpan();
        }

        /// <summary>
        /// Each move here raises CameraMoving, CameraChanged and CameraIdled once, in that order,
        /// before the call returns, and VisibleRegion is derived from the camera or the given span;
        /// the real map raises these from the platform as the camera actually moves and reads the
        /// region back from the drawn map.
        /// </summary>
        void SetCamera(CameraPosition camera, MapSpan region)
        {
            cameraMoved = true;
            CameraMoving?.Invoke(this, new CameraMovingEventArgs(camera));
            CameraPosition = camera;
            VisibleRegion = region ?? camera.ToSpan();
            CameraChanged?.Invoke(this, new CameraChangedEventArgs(camera));
            CameraIdled?.Invoke(this, new CameraIdledEventArgs(camera));
        }

        public void MoveToRegion(MapSpan mapSpan, bool animate = true)
        {
            if (mapSpan == null) throw new ArgumentNullException(nameof(mapSpan));
            var camera = CameraPosition.FromSpan(mapSpan);
            SetCamera(new CameraPosition(mapSpan.Center, camera.Zoom, CameraPosition?.Bearing ?? 0, CameraPosition?.Tilt ?? 0), mapSpan);
        }

        public Task MoveCamera(CameraUpdate cameraUpdate)
        {
            if (cameraUpdate == null) throw new ArgumentNullException(nameof(cameraUpdate));
            SetCamera(cameraUpdate.Apply(CameraPosition), null);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The duration is ignored and the camera jumps at once, so this stub always reports
        /// Finished; the real map animates and can report Canceled when the animation is
        /// interrupted.
        /// </summary>
        public Task<AnimationStatus> AnimateCamera(CameraUpdate cameraUpdate, TimeSpan? duration = null)
        {
            MoveCamera(cameraUpdate);
            return Task.FromResult(AnimationStatus.Finished);
        }

        // Stand-in only: what the user's finger does on the map.
        public void SendMapClicked(Position point) => MapClicked?.Invoke(this, new MapClickedEventArgs(point));

        public void SendMapLongClicked(Position point) => MapLongClicked?.Invoke(this, new MapLongClickedEventArgs(point));

        public bool SendPinClicked(Pin pin)
        {
            var args = new PinClickedEventArgs(pin);
            PinClicked?.Invoke(this, args);
            if (!args.Handled) SelectedPin = pin;
            return args.Handled;
        }

        /// <summary>
        /// Any pin is moved here, even one without IsDraggable, and PinDragging fires just once; on
        /// the real map only draggable pins can be dragged, and PinDragging repeats while the
        /// finger moves.
        /// </summary>
        public void SendPinDragEnd(Pin pin, Position newPosition)
        {
            PinDragStart?.Invoke(this, new PinDragEventArgs(pin));
            pin.Position = newPosition;
            PinDragging?.Invoke(this, new PinDragEventArgs(pin));
            PinDragEnd?.Invoke(this, new PinDragEventArgs(pin));
        }

        public void SendCameraIdled(CameraPosition cameraPosition)
        {
            if (cameraPosition == null) throw new ArgumentNullException(nameof(cameraPosition));
            SetCamera(cameraPosition, null);
        }
    }
}
