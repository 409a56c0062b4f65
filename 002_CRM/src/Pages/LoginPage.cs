/*
 * Builds a sign-in screen whose controls bind to a LoginViewModel, and reveals the credential
 * fields step by step from the role chosen in a picker. The constructor lays out every control and
 * binds the picker, the entries, the forgot-password tap and both buttons to view-model properties
 * and commands. At first only the picker is shown. Whoami_SelectedIndexChanged then sets
 * visibility, read-only state and focus of the workspace, username and password entries for the
 * chosen role, and OnAppearing moves focus to the picker each time the page shows.
 */
using CRM.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;

namespace CRM.Pages
{
    public class LoginPage : ContentPage
    {
        /// <summary>
        /// Kept as fields so the role handler can show, hide, fill and focus the entries after
        /// construction.
        /// </summary>
        private Picker whoami;
        private Entry workspace;
        private Entry username;
        private Entry password;

        public LoginPage()
        {
            // The as cast leaves Style null if the "ContentPage" resource is not a Style.
            Style = Application.Current.Resources["ContentPage"] as Style;
            // Set before the bindings below so their property-name paths resolve against this view
            // model, which receives the page itself.
            BindingContext = new LoginViewModel(this);

            var stackLayout = new StackLayout { Padding = 20 };

            stackLayout.Children.Add(new Label { Text = "Telneren Live", FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)), FontAttributes = FontAttributes.Bold, Margin = new Thickness(0, 0, 0, 20), HorizontalTextAlignment = TextAlignment.Center });

            whoami = new Picker { Margin = new Thickness(0, 0, 0, 5) };
            // This first item is a prompt; choosing it reaches the handler's final else branch,
            // which hides all three entries.
            whoami.Items.Add("I am ...");
            whoami.Items.Add("Retailer");
            whoami.Items.Add("Distributor");
            whoami.Items.Add("Salesman");
            whoami.SetBinding(Picker.SelectedItemProperty, nameof(LoginViewModel.Whoami));
            whoami.IsVisible = true;
            whoami.SelectedIndexChanged += Whoami_SelectedIndexChanged;
            stackLayout.Children.Add(whoami);

            workspace = new Entry { Placeholder = "Workspace", Margin = new Thickness(0, 0, 0, 5) };
            workspace.SetBinding(Entry.TextProperty, nameof(LoginViewModel.Workspace));
            // Workspace, username and password start hidden and appear only once a role is picked.
            workspace.IsVisible = false;
            stackLayout.Children.Add(workspace);

            username = new Entry { Placeholder = "Username", Margin = new Thickness(0, 0, 0, 5) };
            username.SetBinding(Entry.TextProperty, nameof(LoginViewModel.Username));
            username.IsVisible = false;
            stackLayout.Children.Add(username);

            password = new Entry { Placeholder = "Password", IsPassword = true, Margin = new Thickness(0, 0, 0, 10) };
            password.SetBinding(Entry.TextProperty, nameof(LoginViewModel.Password));
            password.IsVisible = false;
            stackLayout.Children.Add(password);

            var forgotLabel = new Label { Text = "Forgot Password ?", TextDecorations = TextDecorations.Underline, Margin = new Thickness(0, 0, 0, 10), HorizontalOptions = LayoutOptions.EndAndExpand, VerticalTextAlignment = TextAlignment.End };
            var forgotTap = new TapGestureRecognizer();
            forgotTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(LoginViewModel.ForgotCommand));
            forgotLabel.GestureRecognizers.Add(forgotTap);
            // Wrapping the label in a one-column grid with EndAndExpand pushes the link to the
            // right edge.
            stackLayout.Children.Add(new Grid { HorizontalOptions = LayoutOptions.EndAndExpand, ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition() }, Children = { forgotLabel } });

            var signInButton = new Button { Text = "Sign In", TextColor = Color.White, BackgroundColor = Color.DarkGoldenrod };
            signInButton.SetBinding(Button.CommandProperty, nameof(LoginViewModel.LoginCommand));
            var signUpButton = new Button { Text = "Sign Up", TextColor = Color.White, BackgroundColor = Color.LightSeaGreen };
            signUpButton.SetBinding(Button.CommandProperty, nameof(LoginViewModel.SignupCommand));
            stackLayout.Children.Add(new Grid { ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition(), }, Children = { signInButton } });
            stackLayout.Children.Add(signUpButton);

            // The scroll view keeps the whole form reachable when the screen leaves too little
            // height.
            Content = new ScrollView { Content = stackLayout, VerticalOptions = LayoutOptions.CenterAndExpand };
        }

        private void Whoami_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (sender is Picker picker)
            {
                // Despite its name, index holds the selected item text, or empty when nothing or a
                // non-string is selected, so the comparisons below never see null.
                var index = picker.SelectedItem as string ?? string.Empty;
                if (index.Equals("Salesman", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Splitting on semicolon, comma or pipe and trimming gives a list of workspace
                    // names. With exactly one entry, the field is filled and hidden again and
                    // focus goes to username: "North" gives Text "North". With zero or several
                    // entries, the field stays visible and gets focus for typing.
                    var workspaces = "".Split(new[] { ';', ',', '|' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList();
                    workspace.IsVisible = true;
                    if (workspaces.Count == 1)
                    {
                        workspace.IsVisible = false;
                        workspace.Text = workspaces.FirstOrDefault();
                    }

                    username.IsVisible = true;
                    password.IsVisible = true;

                    if (workspaces.Count == 1)
                    {
                        username.Focus();
                    }
                    else
                    {
                        workspace.Focus();
                    }
                }
                else if (index.Equals("Retailer", StringComparison.InvariantCultureIgnoreCase)
                    || index.Equals("Distributor", StringComparison.InvariantCultureIgnoreCase)
                    || index.Equals("Both", StringComparison.InvariantCultureIgnoreCase))
                {
                    workspace.IsVisible = false;
                    username.IsVisible = true;
                    // Clearing the name on every switch into these roles drops a value left by an
                    // earlier choice.
                    username.Text = "";
                    // Only a Distributor with exactly one listed name gets it prefilled and
                    // locked, with focus moved on to password. Any other matching role gets an
                    // editable, focused username box.
                    var usernames = "".Split(new[] { ';', ',', '|' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList();
                    // Reset first so a lock set by an earlier Distributor choice does not carry
                    // over.
                    username.IsReadOnly = false;
                    if (index.Equals("Distributor", StringComparison.InvariantCultureIgnoreCase) && usernames.Count == 1)
                    {
                        username.IsReadOnly = true;
                        username.Text = usernames.FirstOrDefault();
                    }
                    password.IsVisible = true;

                    if (index.Equals("Distributor", StringComparison.InvariantCultureIgnoreCase) && usernames.Count == 1)
                    {
                        password.Focus();
                    }
                    else
                    {
                        username.Focus();
                    }
                }
                else
                {
                    // Any other text, including the prompt item, hides all three entries.
                    workspace.IsVisible = false;
                    username.IsVisible = false;
                    password.IsVisible = false;
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            whoami?.Focus();
        }
    }
}
