namespace CRM.ViewModels
{
    /// <summary>
    /// A view model that handles the back button itself; true means it consumed the press.
    /// </summary>
    public interface IBackButtonSense
    {
        bool OnBackButtonPressed();
    }
}
