using System.Windows;
using System.Windows.Media;

namespace TelePrompter
{
    /// <summary>
    /// The script's font and text colour as the main window's text box shows them.
    /// </summary>
    public class FontInfo
    {
        public FontFamily FontFamily { get; }
        public double Size { get; }
        public FontStyle Style { get; }
        public FontStretch Stretch { get; }
        public FontWeight Weight { get; }
        public SolidColorBrush ColorBrush { get; set; }

        public FontInfo(FontFamily fontFamily, double size, FontStyle style, FontStretch stretch, FontWeight weight, SolidColorBrush colorBrush)
        {
            FontFamily = fontFamily;
            Size = size;
            Style = style;
            Stretch = stretch;
            Weight = weight;
            ColorBrush = colorBrush;
        }

        /// <summary>
        /// Tahoma 50 like Data.font, black on the default white background.
        /// </summary>
        public static FontInfo DefaultFontInfo
        {
            get
            {
                return new FontInfo(new FontFamily("Tahoma"), 50, FontStyles.Normal, FontStretches.Normal, FontWeights.Normal, new SolidColorBrush(Colors.Black));
            }
        }
    }
}
