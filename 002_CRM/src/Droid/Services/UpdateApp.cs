/*
 * Background service that checks for a newer app version at most about once an hour. If it finds
 * one, it shows a draggable overlay offering to update, remind later or close. OnCreate uses two
 * stored timestamps to decide whether to check, queries the latest version, and adds the overlay
 * through the window manager. The click handlers and OnDestroy remove the overlay, and OnTouch
 * moves it by updating its layout parameters. Nothing is shown unless the app may draw over other
 * apps.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using CRM.CrossDevice;
using Android.Runtime;
using CRM.Services.Api;
using static Android.Provider.Settings;
using System.Threading.Tasks;
using CRM.Helpers.Models;
using View = Android.Views.View;
using Button = Android.Widget.Button;

namespace CRM.Droid.Services
{
    [Service]
    public class UpdateApp : Service, View.IOnTouchListener
    {
        IWindowManager _windowManager;
        WindowManagerLayoutParams _layoutParams;
        View _floatingView;
        /// <summary>
        /// Window position and raw touch point captured on touch down; later moves are applied as
        /// offsets from them.
        /// </summary>
        private int _initialX, _initialY;
        private float _initialTouchX, _initialTouchY;
        /// <summary>
        /// Cleared when the last check was recent or a remind-later time has not passed; it gates
        /// both the server call and the overlay.
        /// </summary>
        bool shallAsk2Update = true;
        bool hasNewVersion;
        Version latestVersion; 

        /// <summary>
        /// Any failure, including a version string that Version cannot parse, is caught and
        /// ignored, and the service then shows nothing.
        /// </summary>
        public override async void OnCreate()
        {
            try
            {
                base.OnCreate();
                var dt = CrossSettings.Current.GetValueOrDefault("Update.LastChecked", DateTime.MinValue);
                // Example: last checked at 10:30 UTC and now 11:00 UTC gives a cutoff of 10:00,
                // and 10:30 is later, so no check runs.
                if (dt > DateTime.Now.ToUniversalTime().AddMinutes(-60))
                {
                    shallAsk2Update = false;
                }
                var reminder = CrossSettings.Current.GetValueOrDefault("Update.CheckAgain", DateTime.MinValue);
                // Remind later stores now plus one day, which suppresses the prompt until that
                // time.
                if (DateTime.Now.ToUniversalTime() < reminder)
                {
                    shallAsk2Update = false;
                }
                if (shallAsk2Update)
                {
                    var currVersion = new Version(CrossDeviceInfo.Current.AppVersion);
                    // Runs the call on the thread pool and resumes on the main thread when it
                    // returns.
                    var version = await Task.Run(() => AppApi.LatestVersion(CrossDeviceInfo.Current.PackageName));
                    if (version != null && !string.IsNullOrEmpty(version.LatestVersion))
                    {
                        latestVersion = new Version(version.LatestVersion);
                        if (!string.IsNullOrEmpty(version.MinVersion))
                        {
                            // The server's minimum version is only stored here, for other code to
                            // read.
                            CrossSettings.Current.AddOrUpdateValue("App.MinVersion", version.MinVersion);
                        }
                    }
                    if (latestVersion != null)
                    {
                        // Version compares component by component, so 1.10 counts as newer than
                        // 1.9.
                        if (currVersion < latestVersion)
                        {
                            hasNewVersion = true;
                        }
                    }
                    // Recorded whenever a check ran, even when the server returned nothing, so the
                    // next check waits an hour.
                    CrossSettings.Current.AddOrUpdateValue("Update.LastChecked", DateTime.Now.ToUniversalTime());
                }
                if (hasNewVersion && shallAsk2Update)
                {
                    if (CanDrawOverlays(this))
                    {
                        _floatingView = LayoutInflater.From(this).Inflate(Resource.Layout.design_update, null);
                        SetTouchListener();
                        var windowManagerType = WindowManagerTypes.ApplicationOverlay;
                        // API levels below 26 lack the ApplicationOverlay type, so the older Phone
                        // type is used instead.
                        if ((int)Android.OS.Build.VERSION.SdkInt < 26)
                        {
                            windowManagerType = WindowManagerTypes.Phone;
                        }
                        // NotFocusable keeps key input with the window beneath. Center gravity
                        // places the overlay mid-screen, with X and Y starting at zero as offsets.
                        _layoutParams = new WindowManagerLayoutParams(
                            ViewGroup.LayoutParams.WrapContent,
                            ViewGroup.LayoutParams.WrapContent,
                            windowManagerType,
                            WindowManagerFlags.NotFocusable,
                            Android.Graphics.Format.Translucent)
                        {
                            Gravity = GravityFlags.Center
                        };
                        _windowManager = this.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
                        _windowManager.AddView(_floatingView, _layoutParams);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fills the version labels and wires the buttons; only the header strip starts drags. Each
        /// view is optional in the layout and is skipped when absent. latestVersion is set here
        /// because the overlay is shown only after a newer version was found.
        /// </summary>
        void SetTouchListener()
        {
            string applicationName = ApplicationInfo.LoadLabel(PackageManager);
            _floatingView.FindViewById<LinearLayout>(Resource.Id.llHeader).SetOnTouchListener(this);
            var tvApp = _floatingView.FindViewById<TextView>(Resource.Id.tvApp);
            var tvCurrVersion = _floatingView.FindViewById<TextView>(Resource.Id.tvCurrVersion);
            var tvLatestVersion = _floatingView.FindViewById<TextView>(Resource.Id.tvLatestVersion);
            var imgClose = _floatingView.FindViewById<ImageView>(Resource.Id.imgClose);
            var btnUpdate = _floatingView.FindViewById<Button>(Resource.Id.btnUpdate);
            var btnRemindLater = _floatingView.FindViewById<Button>(Resource.Id.btnRemindLater);
            if (tvApp != null)
                tvApp.SetText(applicationName, TextView.BufferType.Normal);
            if (tvCurrVersion != null)
                tvCurrVersion.SetText(CrossDeviceInfo.Current.AppVersion, TextView.BufferType.Normal);
            if (tvLatestVersion != null)
                tvLatestVersion.SetText(latestVersion.ToString(), TextView.BufferType.Normal);
            if (imgClose != null)
                imgClose.Click += imgClose_Click;
            if (btnUpdate != null)
                btnUpdate.Click += btnUpdate_Click;
            if (btnRemindLater != null)
                btnRemindLater.Click += btnRemindLater_Click;
        }

        void imgClose_Click(object sender, EventArgs e)
        {
            if (_floatingView != null)
            {
                _windowManager.RemoveView(_floatingView);
                _floatingView = null;
            }
        }

        void btnRemindLater_Click(object sender, EventArgs e)
        {
            if (_floatingView != null)
            {
                _windowManager.RemoveView(_floatingView);
                _floatingView = null;
            }
            // Writes the Update.CheckAgain time that OnCreate reads.
            CrossSettings.Current.AddOrUpdateValue("Update.CheckAgain", DateTime.Now.ToUniversalTime().AddDays(1));
        }

        void btnUpdate_Click(object sender, EventArgs e)
        {
            if (_floatingView != null)
            {
                _windowManager.RemoveView(_floatingView);
                _floatingView = null;
            }
            // Opens this app's store page so the user can install the update.
            CrossStoreReview.Current.OpenStoreListing(CrossDeviceInfo.Current.PackageName);
        }

        /// <summary>
        /// Returning null means the service cannot be bound; it runs only when started.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            // Removes the overlay if no button has already done so.
            if (_floatingView != null)
            {
                _windowManager.RemoveView(_floatingView);
                _floatingView = null;
            }
        }

        /// <summary>
        /// Drag handling for the header. Example: window X is 0, touch down at RawX 200, and the
        /// finger moves to RawX 260, so X becomes 60 and the overlay follows. Returning true claims
        /// the gesture; other actions return false.
        /// </summary>
        public bool OnTouch(View view, MotionEvent motion)
        {
            switch (motion.Action)
            {
                case MotionEventActions.Down:
                    this._initialX = this._layoutParams.X;
                    this._initialY = this._layoutParams.Y;
                    this._initialTouchX = motion.RawX;
                    this._initialTouchY = motion.RawY;
                    return true;
                case MotionEventActions.Up:
                    return true;
                case MotionEventActions.Move:
                    this._layoutParams.X = this._initialX + (int)(motion.RawX - this._initialTouchX);
                    this._layoutParams.Y = this._initialY + (int)(motion.RawY - this._initialTouchY);
                    this._windowManager.UpdateViewLayout(this._floatingView, this._layoutParams);
                    return true;
            }
            return false;
        }
    }
}
