/*
 * Builds the delivery detail page for an outbound or outbound-resource view model, pins that
 * model's current location on the map, then binds the page to the model; the resource model also
 * gets a back-reference to this page.
 */
using System;
using SignaturePad.Forms;
using CRM.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CRM.Extensions;
using FFImageLoading.Forms;
using Newtonsoft.Json;

namespace CRM.Pages
{
    public partial class DeliveryDetail : ContentPage
    {
        public SignaturePadView signature;
        public Controls.CustomMap Map;
        public DeliveryDetail(object model)
        {
            InitializeComponent();
            // The documents show with the view model's view and remove commands.
            carousel.ItemTemplate = CreateCarouselItemTemplate();
            // The XAML controls exist only after InitializeComponent, so these fields are set
            // after it.
            Map = map;
            signature = signaturePad;
            DeliveriesOutboundViewModel outboundModel = (model as DeliveriesOutboundViewModel);
            if (outboundModel != null && outboundModel.CurrentLocation != null)
            {
                Map.ClearPins();
                // The assignment stores the marker in Label and passes that same text as the pin
                // label; Latitude and Longitude must have values or Value throws.
                Map.AddPin(outboundModel.CurrentLocation.Latitude.Value, outboundModel.CurrentLocation.Longitude.Value, Label = outboundModel.CurrentLocation.Marker);
            }

            DeliveriesOutboundResourceViewModel resourceModel = (model as DeliveriesOutboundResourceViewModel);
            if (resourceModel != null && resourceModel.CurrentLocation != null)
            { 
                // The back-reference is set only when a current location exists.
                resourceModel.deliveryPage = this;
                Map.ClearPins();
                Map.AddPin(resourceModel.CurrentLocation.Latitude.Value, resourceModel.CurrentLocation.Longitude.Value, Label = resourceModel.CurrentLocation.Marker);
            }
            BindingContext = model;
        }
        /// <summary>
        /// Stays null unless the model has a current location.
        /// </summary>
        public String Label { get; }
    }
}
