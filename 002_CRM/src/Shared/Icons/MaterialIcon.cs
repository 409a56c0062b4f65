using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Shared.Icons
{
    /// <summary>
    /// XAML image of a Material Design icon: {icons:MaterialIcon Value=Code.BackburgerIcon,
    /// Color=#FFFFFF, Size=32}. Value names a member of Code ("Code." may lead), or is the glyph.
    /// </summary>
    [ContentProperty(nameof(Value))]
    public class MaterialIcon : IMarkupExtension<ImageSource>
    {
        public string Value { get; set; }
        public Color Color { get; set; } = Color.Default;
        public double Size { get; set; } = 24;

        public ImageSource ProvideValue(IServiceProvider serviceProvider)
        {
            var name = Value?.StartsWith("Code.") == true ? Value.Substring("Code.".Length) : Value;
            var glyph = typeof(Code).GetField(name ?? "")?.GetValue(null) as string ?? Value;
            return new FontImageSource { Glyph = glyph, Color = Color, Size = Size, FontFamily = Code.FontFamily };
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    /// <summary>
    /// The Material Design Icons font and the glyphs the app shows from it.
    /// </summary>
    public static class Code
    {
        public const string FontFamily = "Material Design Icons";
        public const string BackburgerIcon = "\U000F0030";
        public const string MaxcdnIcon = "\U000F0333";
    }
}
