namespace CRM.Controls
{
    /// <summary>
    /// How a prompt control shows an error; None shows none.
    /// </summary>
    public enum ErrorDisplay
    {
        None,
    }
}
