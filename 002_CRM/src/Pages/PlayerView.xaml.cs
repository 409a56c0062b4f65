/*
 * Shows a full-screen player page with no navigation bar and spins its cover image while playback
 * runs. The page passes itself, a title and a url to a PlayerViewModel, loads it when shown and
 * unloads it when hidden. While visible, it listens for "Play" messages carrying a bool. A true
 * value from "CRMApp" starts an endless loop of full turns on the main thread. A false value stops
 * the current turn and cancels the loop's token source, which a field shares between the two
 * paths.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CRM.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlayerView : ContentPage
    {
        /// <summary>
        /// Holds the token source of the current rotation loop, so the stop path can cancel it.
        /// </summary>
        private CancellationTokenSource animateTimerCancellationTokenSource;

        public PlayerView(string title, string url)
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            BindingContext = new PlayerViewModel(this, title, url);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Subscribing here and unsubscribing on disappearing limits play notifications to the
            // time the page is visible.
            MessagingCenter.Subscribe<string, bool>(this, "Play", OnPlay);

            await (BindingContext as PlayerViewModel)?.LoadAsync();
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();

            await (BindingContext as PlayerViewModel)?.UnloadAsync();

            MessagingCenter.Unsubscribe<string, bool>(this, "Play");
        }

        protected override bool OnBackButtonPressed()
        {
            // Pops only when another page lies below this one. Returning true marks back as
            // handled, and false leaves it to the platform.
            if (Navigation.NavigationStack.Count > 1)
            {
                Device.BeginInvokeOnMainThread(() => { Navigation.PopAsync(); });
                return true;
            }

            return false;
        }

        private void OnPlay(string app, bool isPlaying)
        {
            // Messages from any other sender string are ignored.
            if (app.Equals("CRMApp"))
            {
                RotateCover(isPlaying);
            }
        }

        private void RotateCover(bool isPlaying)
        {
            if (isPlaying)
            {
                // Run Cover Animate
                StartCoverAnimation(new CancellationTokenSource());
            }
            else
            {
                // Halts the turn in progress at its current angle. The cancelled source then stops
                // the loop from starting another turn.
                CoverImage.CancelAnimations();

                if (animateTimerCancellationTokenSource != null)
                {
                    animateTimerCancellationTokenSource.Cancel();
                }
            }
        }

        private void StartCoverAnimation(CancellationTokenSource tokenSource)
        {
            try
            {
                animateTimerCancellationTokenSource = tokenSource;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (!animateTimerCancellationTokenSource.IsCancellationRequested)
                    {
                        // Adds 360 degrees to the current rotation over 5000 ms, so each turn is
                        // one revolution at constant speed, starting from wherever an earlier stop
                        // left the image.
                        await CoverImage.RelRotateTo(360, 5000, Easing.Linear);

                        // Re-calling after the await chains one turn after another. The
                        // cancellation check above ends the chain.
                        StartCoverAnimation(animateTimerCancellationTokenSource);
                    }
                });
            }
            catch (TaskCanceledException)
            {
            }
        }
    }
}
