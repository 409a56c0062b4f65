// Stand-in for Xamarin.Forms.Maps: a map view holding its pins and its kind of map. The phone shows the
// screen as text, so a map is its pins: each a label and address at a position.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    public enum MapType
    {
        Street,
    }

    /// <summary>A point on the earth, in degrees.</summary>
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public class Pin
    {
        public string Label { get; set; }
        public string Address { get; set; }
        public Position Position { get; set; }
    }

    public class Map : View
    {
        public static readonly BindableProperty MapTypeProperty = BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);

        public MapType MapType
        {
            get => (MapType)GetValue(MapTypeProperty);
            set => SetValue(MapTypeProperty, value);
        }

        /// <summary>The pins on the map, in the order they were put there.</summary>
        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();
    }
}
