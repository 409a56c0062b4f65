namespace CRM.Shared.EventToCommand
{
    /// <summary>
    /// Gives the row a ListView's ItemSelected was raised for.
    /// </summary>
    public class SelectedItemChangedEventArgsConverter : ItemTappedEventArgsConverter
    {
    }
}
