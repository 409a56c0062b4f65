namespace CRM.Helpers
{
    /// <summary>
    /// Kinds of user the companion search asks for (sent as FindUsers' ProviderId).
    /// </summary>
    public enum UserTypes
    {
        Retailer = 1
    }
}
