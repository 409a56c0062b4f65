using System;
using System.Threading.Tasks;
using Android.App;
using Android.OS;

namespace CRM.Droid.Services
{
    /// <summary>
    /// Shows an AlertDialog on the main thread and returns a Task. The Task completes with the
    /// MessageResult of the button the user taps.
    /// </summary>
    public class DialogAlert
    {
        Activity mcontext;

        public DialogAlert(Activity activity)
        {
            this.mcontext = activity;

        }

        public Task<MessageResult> Show(string Title, string Message, bool SetCancelable = false,
        bool SetInverseBackgroundForced = false,
        MessageResult PositiveButton = MessageResult.OK,
        MessageResult NegativeButton = MessageResult.NONE,
        MessageResult NeutralButton = MessageResult.NONE,
        int IconAttribute = Android.Resource.Attribute.AlertDialogIcon)
        {
            var tcs = new TaskCompletionSource<MessageResult>();

            var builder = new Android.App.AlertDialog.Builder(mcontext);
            builder.SetIconAttribute(IconAttribute);
            builder.SetTitle(Title);
            builder.SetMessage(Message);
            builder.SetCancelable(SetCancelable);

            // Each button is labelled with its enum name. NONE gives an empty label, which the
            // dialog does not show as a button, and tapping a button sets its value as the task
            // result.
            builder.SetPositiveButton((PositiveButton != MessageResult.NONE) ? PositiveButton.ToString() : string.Empty, (senderAlert, args) =>
            {
                tcs.SetResult(PositiveButton);
            });

            builder.SetNegativeButton((NegativeButton != MessageResult.NONE) ? NegativeButton.ToString() : string.Empty, (a, b) => { tcs.SetResult(NegativeButton); });
            builder.SetNeutralButton((NeutralButton != MessageResult.NONE) ? NeutralButton.ToString() : string.Empty, (a, b) => { tcs.SetResult(NeutralButton); });

            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => { });

            // The dialog is built here but shown on the UI thread, because Android dialogs must be
            // shown there and Show may be called from any thread.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                builder.Show();
            });

            return tcs.Task;

        }

        /// <summary>
        /// The button labels come straight from these names, so renaming a member changes the text
        /// shown to the user.
        /// </summary>
        public enum MessageResult { NONE, OK, CANCEL, ABORT, RETRY, IGNORE, YES, NO }
    }
}
