// Stand-in for Xamarin.Forms.GoogleMaps 3.x (not the real package): Pin, Polyline, Polygon, Circle, BitmapDescriptor and UiSettings.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace Xamarin.Forms.GoogleMaps
{
    public enum PinType { Generic, Place, SavedPin, SearchResult }

    public enum BitmapDescriptorType { Default, Bundle, Stream, AbsolutePath, View }

    public sealed class BitmapDescriptor
    {
        BitmapDescriptor(BitmapDescriptorType type) => Type = type;

        public BitmapDescriptorType Type { get; private set; }
        public Color Color { get; private set; }
        public string BundleName { get; private set; }
        public Stream Stream { get; private set; }
        public string AbsolutePath { get; private set; }
        public View View { get; private set; }
        public string Id { get; private set; }

        internal static BitmapDescriptor Make(BitmapDescriptorType type, Action<BitmapDescriptor> fill)
        {
            var d = new BitmapDescriptor(type);
            fill(d);
            return d;
        }

        internal void Set(Color color = default, string bundle = null, Stream stream = null, string path = null, View view = null, string id = null)
        {
            Color = color; BundleName = bundle; Stream = stream; AbsolutePath = path; View = view; Id = id;
        }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor DefaultMarker(Color color) =>
            BitmapDescriptor.Make(BitmapDescriptorType.Default, d => d.Set(color: color, id: color.ToString()));

        public static BitmapDescriptor FromBundle(string bundleName) =>
            BitmapDescriptor.Make(BitmapDescriptorType.Bundle, d => d.Set(bundle: bundleName, id: bundleName));

        public static BitmapDescriptor FromStream(Stream stream, string id = null) =>
            BitmapDescriptor.Make(BitmapDescriptorType.Stream, d => d.Set(stream: stream, id: id));

        public static BitmapDescriptor FromPath(string absolutePath) =>
            BitmapDescriptor.Make(BitmapDescriptorType.AbsolutePath, d => d.Set(path: absolutePath, id: absolutePath));

        public static BitmapDescriptor FromView(View view, string id = null) =>
            BitmapDescriptor.Make(BitmapDescriptorType.View, d => d.Set(view: view, id: id));
    }

    public sealed class Pin : BindableObject
    {
        public static readonly BindableProperty TypeProperty = BindableProperty.Create(nameof(Type), typeof(PinType), typeof(Pin), PinType.Generic);
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(Position), typeof(Pin), default(Position));
        public static readonly BindableProperty AddressProperty = BindableProperty.Create(nameof(Address), typeof(string), typeof(Pin), null);
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(Pin), null);
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(BitmapDescriptor), typeof(Pin), null);
        public static readonly BindableProperty IsDraggableProperty = BindableProperty.Create(nameof(IsDraggable), typeof(bool), typeof(Pin), false);
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(Pin), true);
        public static readonly BindableProperty RotationProperty = BindableProperty.Create(nameof(Rotation), typeof(float), typeof(Pin), 0f);
        public static readonly BindableProperty ZIndexProperty = BindableProperty.Create(nameof(ZIndex), typeof(int), typeof(Pin), 0);

        public PinType Type { get => (PinType)GetValue(TypeProperty); set => SetValue(TypeProperty, value); }
        public Position Position { get => (Position)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public string Address { get => (string)GetValue(AddressProperty); set => SetValue(AddressProperty, value); }
        public string Label { get => (string)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
        public BitmapDescriptor Icon { get => (BitmapDescriptor)GetValue(IconProperty); set => SetValue(IconProperty, value); }
        public bool IsDraggable { get => (bool)GetValue(IsDraggableProperty); set => SetValue(IsDraggableProperty, value); }
        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public float Rotation { get => (float)GetValue(RotationProperty); set => SetValue(RotationProperty, value); }
        public int ZIndex { get => (int)GetValue(ZIndexProperty); set => SetValue(ZIndexProperty, value); }
        public object Tag { get; set; }

        bool Same(Pin other) => string.Equals(Label, other.Label) && Position.Equals(other.Position) && Type == other.Type && string.Equals(Address, other.Address);

        public override bool Equals(object obj) => obj is Pin other && (ReferenceEquals(this, other) || Same(other));
        public override int GetHashCode() => HashCode.Combine(Label, Position, Type, Address);

        public static bool operator ==(Pin left, Pin right) => ReferenceEquals(left, right) || (left is object && left.Equals(right));
        public static bool operator !=(Pin left, Pin right) => !(left == right);
    }

    public sealed class Polyline : BindableObject
    {
        public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(Polyline), 1f);
        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(Polyline), Color.Blue);
        public static readonly BindableProperty IsClickableProperty = BindableProperty.Create(nameof(IsClickable), typeof(bool), typeof(Polyline), false);
        public static readonly BindableProperty ZIndexProperty = BindableProperty.Create(nameof(ZIndex), typeof(int), typeof(Polyline), 0);

        public float StrokeWidth { get => (float)GetValue(StrokeWidthProperty); set => SetValue(StrokeWidthProperty, value); }
        public Color StrokeColor { get => (Color)GetValue(StrokeColorProperty); set => SetValue(StrokeColorProperty, value); }
        public bool IsClickable { get => (bool)GetValue(IsClickableProperty); set => SetValue(IsClickableProperty, value); }
        public int ZIndex { get => (int)GetValue(ZIndexProperty); set => SetValue(ZIndexProperty, value); }
        public IList<Position> Positions { get; } = new ObservableCollection<Position>();
        public object Tag { get; set; }
    }

    public sealed class Polygon : BindableObject
    {
        public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(Polygon), 1f);
        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(Polygon), Color.Blue);
        public static readonly BindableProperty FillColorProperty = BindableProperty.Create(nameof(FillColor), typeof(Color), typeof(Polygon), Color.Blue);
        public static readonly BindableProperty IsClickableProperty = BindableProperty.Create(nameof(IsClickable), typeof(bool), typeof(Polygon), false);
        public static readonly BindableProperty ZIndexProperty = BindableProperty.Create(nameof(ZIndex), typeof(int), typeof(Polygon), 0);

        public float StrokeWidth { get => (float)GetValue(StrokeWidthProperty); set => SetValue(StrokeWidthProperty, value); }
        public Color StrokeColor { get => (Color)GetValue(StrokeColorProperty); set => SetValue(StrokeColorProperty, value); }
        public Color FillColor { get => (Color)GetValue(FillColorProperty); set => SetValue(FillColorProperty, value); }
        public bool IsClickable { get => (bool)GetValue(IsClickableProperty); set => SetValue(IsClickableProperty, value); }
        public int ZIndex { get => (int)GetValue(ZIndexProperty); set => SetValue(ZIndexProperty, value); }
        public IList<Position> Positions { get; } = new ObservableCollection<Position>();
        public IList<Position[]> Holes { get; } = new ObservableCollection<Position[]>();
        public object Tag { get; set; }
    }

    public sealed class Circle : BindableObject
    {
        public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(Circle), 1f);
        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(Circle), Color.Blue);
        public static readonly BindableProperty FillColorProperty = BindableProperty.Create(nameof(FillColor), typeof(Color), typeof(Circle), Color.Blue);
        public static readonly BindableProperty CenterProperty = BindableProperty.Create(nameof(Center), typeof(Position), typeof(Circle), default(Position));
        public static readonly BindableProperty RadiusProperty = BindableProperty.Create(nameof(Radius), typeof(Distance), typeof(Circle), Distance.FromMeters(1));

        public float StrokeWidth { get => (float)GetValue(StrokeWidthProperty); set => SetValue(StrokeWidthProperty, value); }
        public Color StrokeColor { get => (Color)GetValue(StrokeColorProperty); set => SetValue(StrokeColorProperty, value); }
        public Color FillColor { get => (Color)GetValue(FillColorProperty); set => SetValue(FillColorProperty, value); }
        public Position Center { get => (Position)GetValue(CenterProperty); set => SetValue(CenterProperty, value); }
        public Distance Radius { get => (Distance)GetValue(RadiusProperty); set => SetValue(RadiusProperty, value); }
        public object Tag { get; set; }
    }

    /// <summary>
    /// Nothing in this stub reads these settings, so turning a gesture or control off changes no
    /// behavior here; on the real map each setting is applied to the native map.
    /// </summary>
    public sealed class UiSettings
    {
        public bool CompassEnabled { get; set; } = true;
        public bool RotateGesturesEnabled { get; set; } = true;
        public bool MyLocationButtonEnabled { get; set; }
        public bool IndoorLevelPickerEnabled { get; set; } = true;
        public bool ScrollGesturesEnabled { get; set; } = true;
        public bool TiltGesturesEnabled { get; set; } = true;
        public bool ZoomControlsEnabled { get; set; } = true;
        public bool ZoomGesturesEnabled { get; set; } = true;
        public bool MapToolbarEnabled { get; set; } = true;
    }
}
