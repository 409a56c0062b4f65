using Xamarin.Forms;

namespace CRM.Controls
{
    /// <summary>
    /// An Entry whose Placeholder prompts for the value; FloatingHintEnabled keeps that prompt
    /// above the text once there is text, and ErrorDisplay says how errors are shown.
    /// </summary>
    public class PromptEntry : Entry
    {
        public static readonly BindableProperty ErrorDisplayProperty = BindableProperty.Create(nameof(ErrorDisplay), typeof(ErrorDisplay), typeof(PromptEntry), ErrorDisplay.None);
        public static readonly BindableProperty FloatingHintEnabledProperty = BindableProperty.Create(nameof(FloatingHintEnabled), typeof(bool), typeof(PromptEntry), true);

        public ErrorDisplay ErrorDisplay
        {
            get => (ErrorDisplay)GetValue(ErrorDisplayProperty);
            set => SetValue(ErrorDisplayProperty, value);
        }

        public bool FloatingHintEnabled
        {
            get => (bool)GetValue(FloatingHintEnabledProperty);
            set => SetValue(FloatingHintEnabledProperty, value);
        }
    }
}
