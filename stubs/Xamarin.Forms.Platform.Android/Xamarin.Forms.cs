// Stand-in for Xamarin.Forms.Forms of Forms' Android platform: SetFlags, and Init, which gives Forms the headless
// platform services of this host (main loop, timers, sizes, system resources) and answers the pages' alerts,
// action sheets and prompts by putting them to the user (StandIn.Phone).
using System;
using System.Linq;
using Android.Content;
using Android.OS;
using StandIn;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static readonly object subscriber = new object();

        public static bool IsInitialized { get; private set; }

        public static void SetFlags(params string[] flags) => Device.SetFlags(flags);

        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new PlatformServices();
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlowDirection(FlowDirection.LeftToRight);

            MessagingCenter.Unsubscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(subscriber, Page.PromptSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, args) =>
            {
                var buttons = new[] { args.Accept, args.Cancel }.Where(b => b != null).ToArray();
                // Anything but the accept button (the cancel button, back) is a no.
                Phone.Ask(args.Title, args.Message, buttons).ContinueWith(t => MainLoop.Post(() => args.SetResult(args.Accept != null && t.Result == args.Accept)));
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, args) =>
            {
                var buttons = new[] { args.Destruction }.Concat(args.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { args.Cancel }).Where(b => b != null).ToArray();
                Phone.Ask(args.Title, null, buttons).ContinueWith(t => MainLoop.Post(() => args.SetResult(buttons.Contains(t.Result) ? t.Result : args.Cancel)));
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(subscriber, Page.PromptSignalName, (page, args) =>
            {
                // The cancel button gives null; the accept button alone keeps the initial value; else the text typed.
                Phone.AskText(args.Title, args.Message, args.Accept, args.Cancel).ContinueWith(t => MainLoop.Post(() =>
                    args.SetResult(t.Result == null || t.Result == args.Cancel ? null : t.Result == args.Accept ? args.InitialValue : t.Result)));
            });
            IsInitialized = true;
        }
    }
}
