using Xamarin.Forms.Maps;

namespace CRM.Controls
{
    /// <summary>
    /// A map whose pins the pages set by position: each AddPin puts a MapPin on it, ClearPins
    /// takes them all away.
    /// </summary>
    public class CustomMap : Map
    {
        public CustomMap() : base()
        {
        }

        public void AddPin(double latitude, double longitude, string label, string address = "")
        {
            Pins.Add(new MapPin { Label = label, Address = address, Position = new Position(latitude, longitude) });
        }

        public void ClearPins()
        {
            Pins.Clear();
        }
    }
}
