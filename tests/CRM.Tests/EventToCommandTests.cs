using CRM.Shared.EventToCommand;
using Xamarin.Forms;
using Xunit;

namespace CRM.Tests
{
    public class EventToCommandTests
    {
        static EventToCommandTests() => Forms.Init(null, null);

        public class ViewModel
        {
            public object Received;
            public Command ItemTapCommand => new Command(p => Received = p);
        }

        static EventToCommandBehavior Bound(EventToCommandBehavior behavior)
        {
            behavior.SetBinding(EventToCommandBehavior.CommandProperty, "ItemTapCommand");
            return behavior;
        }

        [Fact]
        public void EventRunsTheViewModelsCommandWithConvertedArgsOrTheFixedParameter()
        {
            var vm = new ViewModel();
            var listView = new ListView { ItemsSource = new[] { "a", "b" }, BindingContext = vm };
            listView.Behaviors.Add(Bound(new EventToCommandBehavior { EventName = "ItemTapped", EventArgsConverter = new ItemTappedEventArgsConverter() }));
            listView.NotifyRowTapped(1, null);
            Assert.Equal("b", vm.Received);

            var entry = new Entry();
            entry.Behaviors.Add(Bound(new EventToCommandBehavior { EventName = "TextChanged", CommandParameter = "QtyChanged" }));
            entry.BindingContext = vm;
            entry.Text = "5";
            Assert.Equal("QtyChanged", vm.Received);
        }
    }
}
