using Xamarin.Forms;

namespace CRM.ViewModels
{
    /// <summary>
    /// The BindingContext CatalogCategories gives itself in place of the Catalog's CatalogViewModel;
    /// its only caller creates it, so it holds nothing the page can bind to.
    /// </summary>
    public class CatalogCategoriesAmt : BindableObject
    {
    }
}
