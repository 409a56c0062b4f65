using CRM.Controllers;
using CRM.Localization;
using CRM.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CRM.Controllers.PickerManagers;
using CRM.ViewModel;
using CRM.Views;
using static CRM.Controllers.PickerManagers.PickerManager;
using Plugin.InputKit.Shared.Controls;
using LiveCommerce.Model.Model.SupportingModels;
using CRM.Helper;
using LiveCommerce.Model.Model.RequestReponseModels.Cheque;
using LiveCommerce.Model.Model.RequestReponseModels.DraftRequests;
using LiveCommerce.Model.Model.RequestReponseModels.OrderRequests;
using LiveCommerce.Model.Model.Enums;
using CRM.Localization.Droid;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentIn : ContentPage
	{
	}
}
