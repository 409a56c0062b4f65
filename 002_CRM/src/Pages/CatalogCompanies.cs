using System.CodeDom.Compiler;
using CRM.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

// CatalogCompanies.xaml has no x:Class, since the fields XamlG would write for it are below; so the id
// XamlG would give it is written here, and LoadFromXaml finds the XAML through it.
[assembly: XamlResourceId ("CRM.src.Pages.CatalogCompanies.xaml", "src/Pages/CatalogCompanies.xaml", typeof (CRM.Pages.CatalogCompanies))]

namespace CRM.Pages {
	public partial class CatalogCompanies : ContentPage {
		[GeneratedCode ("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")] private ContentPage root;
		[GeneratedCode ("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")] private SelectAllEntry quantity;
		private void __InitComponentRuntime ()
		{
			this.LoadFromXaml (typeof (CatalogCompanies));
			root = this.FindByName<ContentPage> ("root");
			quantity = this.FindByName<SelectAllEntry> ("quantity");
		}
		private sealed class CompanyItemTemplate
		{
			internal object[] parentValues;
			internal CatalogCompanies root;
			public CompanyItemTemplate ()
			{
			}
			internal object LoadDataTemplate ()
			{
				var grid = new Grid {
					RowSpacing = 5d,
					ColumnSpacing = 3d,
					Padding = new Thickness (3d, 3d, 3d, 3d)
				};
				grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (8d, GridUnitType.Star) });
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });

				var companyLabel = new Label {
					FontSize = Device.GetNamedSize (NamedSize.Medium, typeof (Label)),
					FontAttributes = FontAttributes.Bold | FontAttributes.Italic
				};
				Grid.SetRow (companyLabel, 0);
				Grid.SetColumn (companyLabel, 0);
				companyLabel.SetBinding (Label.TextProperty, "CompanyName");
				grid.Children.Add (companyLabel);

				return new ViewCell { View = grid };
			}
		}
		private sealed partial class amx
		{
			internal object[] parentValues;
			internal CatalogCompanies root;
			public amx ()
			{
			}
		}
	}
}
