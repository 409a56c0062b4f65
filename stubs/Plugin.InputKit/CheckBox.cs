// Stand-in for InputKit's CheckBox: Xamarin.Forms' check box (IsChecked, two-way) that also runs
// CheckChangedCommand with CommandParameter each time it is ticked or cleared.
using System.Windows.Input;
using Xamarin.Forms;

namespace Plugin.InputKit.Shared.Controls
{
    public class CheckBox : Xamarin.Forms.CheckBox
    {
        public static readonly BindableProperty CheckChangedCommandProperty = BindableProperty.Create(nameof(CheckChangedCommand), typeof(ICommand), typeof(CheckBox));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(CheckBox));

        public CheckBox()
        {
            CheckedChanged += (s, e) =>
            {
                if (CheckChangedCommand?.CanExecute(CommandParameter) == true)
                    CheckChangedCommand.Execute(CommandParameter);
            };
        }

        public ICommand CheckChangedCommand
        {
            get => (ICommand)GetValue(CheckChangedCommandProperty);
            set => SetValue(CheckChangedCommandProperty, value);
        }

        public object CommandParameter
        {
            get => (object)GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }
    }
}
