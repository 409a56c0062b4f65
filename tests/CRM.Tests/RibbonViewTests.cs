using System.Collections.Generic;
using CRM.Controls;
using Xamarin.Forms;
using Xunit;

namespace CRM.Tests
{
    public class RibbonViewTests
    {
        class Tabs
        {
            public List<string> Items { get; } = new List<string> { "PENDING", "DELIVERED", "COMPLETED" };
            public int Selected { get; set; }
            public string Shown;
            public Command TabCommand => new Command(tab => Shown = (string)tab);
        }

        [Fact]
        public void TappingATabSelectsItAndRunsTheCommandWithItsText()
        {
            Forms.Init(null, null);
            var model = new Tabs();
            var ribbon = new RibbonView { BindingContext = model };
            ribbon.SetBinding(RibbonView.ItemsSourceProperty, "Items");
            ribbon.SetBinding(RibbonView.ItemSelectedProperty, "TabCommand");
            ribbon.SetBinding(RibbonView.SelectedItemIndexProperty, "Selected");

            ((Button)((StackLayout)ribbon.Content).Children[2]).SendClicked();

            Assert.Equal("COMPLETED", model.Shown);
            Assert.Equal(2, model.Selected);
        }
    }
}
