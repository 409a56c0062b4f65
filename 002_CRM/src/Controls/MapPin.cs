/*
 * A map Pin subclass that adds one settable Url string.
 */
using Xamarin.Forms.Maps;

namespace  CRM.Controls
{
	public class MapPin : Pin
	{
	    public string Url { get; set; }
		public MapPin() : base()
		{

		}
	}
}
