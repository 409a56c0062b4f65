using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SkiaSharp.Views.Forms;
using FFImageLoading.Forms;

using CRM.CustomControl;
using CRM.Droid;

namespace CRM.Pages
{
	public partial class MyCompanions : ContentPage
	{
	}
}
