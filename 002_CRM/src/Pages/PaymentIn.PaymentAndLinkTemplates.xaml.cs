using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    public partial class PaymentIn : ContentPage
    {
        /// <summary>
        /// Builds one receipt row: date, payer and amount, then source and status, then the
        /// transaction id and the bank reference, each shown only when present.
        /// </summary>
        private sealed class PaymentTemplate
        {
            internal object[] parentValues;
            internal PaymentIn root;

            internal object LoadDataTemplate()
            {
                var grid = new Grid { RowSpacing = 0, ColumnSpacing = 3, Margin = new Thickness(0, 10, 0, 10) };
                for (var row = 0; row < 4; row++)
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // 3:7:3, the same split as the DATE / PAYER / AMOUNT header above the list.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

                AddLabel(grid, 0, 0, "Date", "{0:dd-MM-yy}").HorizontalOptions = LayoutOptions.StartAndExpand;
                AddLabel(grid, 0, 1, "Buyer").FontAttributes = FontAttributes.Bold | FontAttributes.Italic;
                var amount = AddLabel(grid, 0, 2, "Amount", "{0:0.00}");
                amount.FontAttributes = FontAttributes.Bold | FontAttributes.Italic;
                amount.HorizontalOptions = LayoutOptions.EndAndExpand;
                var source = AddLabel(grid, 1, 0, "Source");
                source.FontAttributes = FontAttributes.Bold;
                source.HorizontalOptions = LayoutOptions.StartAndExpand;
                AddLabel(grid, 1, 1, "InboundStatus").FontAttributes = FontAttributes.Bold;
                AddOptional(grid, 2, "TxnId:", "TransactionId");
                AddOptional(grid, 3, "UTR #", "BankRefNumber");

                return new ViewCell { View = grid };
            }

            private static Label AddLabel(Grid grid, int row, int column, string path, string format = null)
            {
                var label = new Label();
                label.SetBinding(Label.TextProperty, new Binding(path, stringFormat: format));
                grid.Children.Add(label, column, row);
                return label;
            }

            /// <summary>
            /// A caption and its value, both hidden while the value is empty.
            /// </summary>
            private void AddOptional(Grid grid, int row, string caption, string path)
            {
                var visibility = (IValueConverter)root.FindStaticResource("Visibility");
                var captionLabel = new Label { Text = caption };
                captionLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(path, converter: visibility));
                grid.Children.Add(captionLabel, 0, row);
                AddLabel(grid, row, 1, path).SetBinding(VisualElement.IsVisibleProperty, new Binding(path, converter: visibility));
            }
        }

        /// <summary>
        /// Builds one collection-link row with its share icon: the page's own LoadDataTemplate
        /// (PaymentIn.LinkRow), whose columns match the link header.
        /// </summary>
        private sealed class LinkTemplate
        {
            internal object[] parentValues;
            internal PaymentIn root;

            internal object LoadDataTemplate() => root.LoadDataTemplate();
        }
    }
}
