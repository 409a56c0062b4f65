using System.Threading.Tasks;

namespace CRM.Services
{
    /// <summary>
    /// Hands a UPI payment to the phone's UPI app; the task ends with that app's response.
    /// </summary>
    public interface IUPIPayment
    {
        Task<string> RequestUPIPayment(string PayeeVPA, string PayeeName, string Remarks, double Amount, string TransId);
    }
}
