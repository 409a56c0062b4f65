#pragma warning disable 1591

namespace CRM.Droid
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.0.93")]
	public partial class Resource
	{
		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public partial class Id
		{
			public const int btnRemindLater = 2131361792;
			public const int btnUpdate = 2131361793;
			public const int imgClose = 2131361794;
			public const int llHeader = 2131361795;
			public const int tvApp = 2131361796;
			public const int tvCurrVersion = 2131361797;
			public const int tvLatestVersion = 2131361798;
		}
		
		public partial class Layout
		{
			public const int design_update = 2131558400;
			public const int Tabbar = 2131558401;
			public const int Toolbar = 2131558402;
		}
	}
}
#pragma warning restore 1591
