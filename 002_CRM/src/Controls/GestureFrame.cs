/*
 * A Frame subclass whose only member is a base-calling constructor.
 */
using Xamarin.Forms;

namespace  CRM.Controls
{
	public class GestureFrame : Frame
	{


		public GestureFrame() : base()
		{

		}
	}
}
