/*
 * Builds, in code, the list-row view for one delivered inbound bill: a ViewCell whose three-row
 * grid shows bill number and date, supplier and payment type, and amount on the first row, then
 * who delivered it and when on the next two. Every value comes from a binding path resolved
 * against whatever BindingContext the cell is given, so one built cell can show any item whose
 * properties carry these names. Nothing is shared between calls, so each call returns a fresh,
 * independent cell.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microcharts;
using SkiaSharp;
using CRM.Droid;
using CRM.Views;
using CRM.Models;
using CRM.Helpers;
using System.Net.Http;
using Newtonsoft.Json;
using CRM.Controls;
using CRM.HttpServices;

namespace CRM.Pages
{
    public partial class DeliveriesInbound : ContentPage
    {
        private sealed partial class DeliveryItemTemplate
        {
            internal object LoadDataTemplate()
            {
                // Looked up once and reused by the four small "Delivered" labels, so they all
                // share the platform's small size.
                double smallFontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));

                var grid = new Grid
                {
                    RowSpacing = 5,
                    ColumnSpacing = 3,
                    Padding = new Thickness(3, 0, 3, 0)
                };
                // All three rows are Auto, so each row is as tall as its tallest content rather
                // than a fixed share of the cell.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // The star widths split the free width 5:8:4 out of 17; on a 340-wide cell, after
                // 6 of padding and 6 of column spacing, that gives about 96.5, 154.4 and 77.2.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });

                var billStack = new StackLayout
                {
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };
                Grid.SetRow(billStack, 0);
                Grid.SetColumn(billStack, 0);
                var billNumberLabel = new Label
                {
                    TextColor = Color.Goldenrod,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                billNumberLabel.SetBinding(Label.TextProperty, "BillNumber");
                billStack.Children.Add(billNumberLabel);
                var billDateLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                // The format gives two-digit day, month and year joined by hyphens, keeping the
                // date short for the narrow first column.
                billDateLabel.SetBinding(Label.TextProperty, "BillDate", stringFormat: "{0:dd-MM-yy}");
                billStack.Children.Add(billDateLabel);
                grid.Children.Add(billStack);

                var supplierStack = new StackLayout
                {
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };
                Grid.SetRow(supplierStack, 0);
                Grid.SetColumn(supplierStack, 1);
                // Tail truncation ends a long supplier name with an ellipsis instead of wrapping,
                // which keeps the Auto first row from growing.
                var supplierNameLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontAttributes = FontAttributes.Bold | FontAttributes.Italic
                };
                supplierNameLabel.SetBinding(Label.TextProperty, "SupplierName");
                supplierStack.Children.Add(supplierNameLabel);
                var paymentTypeLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontAttributes = FontAttributes.Bold
                };
                paymentTypeLabel.SetBinding(Label.TextProperty, "PaymentType");
                supplierStack.Children.Add(paymentTypeLabel);
                grid.Children.Add(supplierStack);

                var billAmountLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold | FontAttributes.Italic,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                // Set to the last, narrowest column and pushed to its end edge so amounts line up
                // on the right across rows.
                Grid.SetRow(billAmountLabel, 0);
                Grid.SetColumn(billAmountLabel, 2);
                // "{0:0.00}" always shows two decimals and no thousands grouping, so 1234.5
                // appears as 1234.50.
                billAmountLabel.SetBinding(Label.TextProperty, "BillAmount", stringFormat: "{0:0.00}");
                grid.Children.Add(billAmountLabel);

                // The top margin adds 5 to the grid's own RowSpacing of 5, spacing this line
                // further from the bill details above.
                var deliveredByStack = new StackLayout
                {
                    Margin = new Thickness(0, 5, 0, 0),
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                Grid.SetRow(deliveredByStack, 1);
                Grid.SetColumn(deliveredByStack, 0);
                // Spanning all three columns with EndAndExpand lets the caption and name sit
                // right-aligned across the full cell width.
                Grid.SetColumnSpan(deliveredByStack, 3);
                deliveredByStack.Children.Add(new Label
                {
                    Text = "Delivered By: ",
                    FontSize = smallFontSize,
                    FontAttributes = FontAttributes.Italic
                });
                var deliverymanLabel = new Label
                {
                    FontSize = smallFontSize,
                    FontAttributes = FontAttributes.Italic
                };
                deliverymanLabel.SetBinding(Label.TextProperty, "DeliverymanName");
                deliveredByStack.Children.Add(deliverymanLabel);
                grid.Children.Add(deliveredByStack);

                var deliveredOnStack = new StackLayout
                {
                    Margin = new Thickness(0, 5, 0, 0),
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                // Laid out the same way as the delivered-by line, one row lower.
                Grid.SetRow(deliveredOnStack, 2);
                Grid.SetColumn(deliveredOnStack, 0);
                Grid.SetColumnSpan(deliveredOnStack, 3);
                deliveredOnStack.Children.Add(new Label
                {
                    Text = "Delivered On: ",
                    FontSize = smallFontSize,
                    FontAttributes = FontAttributes.Italic
                });
                var deliveredOnLabel = new Label
                {
                    FontSize = smallFontSize,
                    FontAttributes = FontAttributes.Italic
                };
                // Unlike the bill date, this shows a four-digit year and a 24-hour time down to
                // seconds.
                deliveredOnLabel.SetBinding(Label.TextProperty, "DeliveredOn", stringFormat: "{0:dd-MM-yyyy HH:mm:ss}");
                deliveredOnStack.Children.Add(deliveredOnLabel);
                grid.Children.Add(deliveredOnStack);

                // The grid is wrapped in a ViewCell and returned as object, leaving the binding
                // context to be supplied by whatever shows the cell.
                return new ViewCell { View = grid };
            }
        }
    }
}
