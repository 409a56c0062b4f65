/*
 * Backs a gallery page with a bindable IsBusy flag and three commands for its view to bind to. The
 * page given to the constructor is kept so the action command can pass it to Utils.CheckGPS, while
 * the refresh command only sets CanLoadMore back to true after a short delay.
 */
using CRM.Helpers.Models;
using CRM.Helpers;
using CRM.Models;
using CRM.Pages;
using CRM.Services.Api;
using CRM.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using CRM.Extensions;
using CRM.Shared.InfiniteScrolling;

namespace CRM.ViewModels
{
    public class GalleryViewModel : BindableObject
    {
        Page page;

        public GalleryViewModel(Page page) 
        {
            this.page = page;
        }

        /// <summary>
        /// Registered as a bindable property rather than a plain field, so setting IsBusy notifies
        /// bound views through BindableObject's own change tracking.
        /// </summary>
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create("IsBusy", typeof(bool), typeof(GalleryViewModel), false);

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }


        const int PageSize = 50;

        Command itemTapCommand;

        public const string ItemTapCommandPropertyName = "ItemTapCommand";

        public Command ItemTapCommand
        {
            // The command is built on the first read and cached in the field, so every binding
            // gets the same instance; the other two commands follow the same pattern.
            get { return itemTapCommand ?? (itemTapCommand = new Command(async (o) => await ExecuteItemTapCommand(o))); }
        }

        protected async Task ExecuteItemTapCommand(object o)
        {
            await Task.Run(() =>
            {
            });
        }



        Command refreshCommand;

        public const string RefreshCommandPropertyName = "RefreshCommand";

        public Command RefreshCommand
        {
            get { return refreshCommand ??= new Command(async () => await ExecuteRefreshCommand()); }
        }

        bool CanLoadMore = true;

        protected async Task ExecuteRefreshCommand()
        {
            await Task.Delay(5);
            CanLoadMore = true;
        }


        Command actionCommand;

        public const string ActionCommandPropertyName = "ActionCommand";

        public Command ActionCommand
        {
            get { return actionCommand ?? (actionCommand = new Command(async (o) => await ExecuteActionCommand(o))); }
        }

        protected async Task ExecuteActionCommand(object o)
        {
            await Utils.CheckGPS(page);
        }
    }
}
