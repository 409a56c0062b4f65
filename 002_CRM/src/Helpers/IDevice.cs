namespace CRM.Helpers.Abstraction
{
    /// <summary>
    /// The device, as the platform registers it with DependencyService.
    /// </summary>
    public interface IDevice
    {
    }
}
