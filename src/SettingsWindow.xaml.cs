/*
 * Edits the program's settings in its own fields until OK. Field initializers take the current
 * Data values, the constructor fills the controls, and the text combo box swaps scripts in and out
 * of a copied list through StoreText. The font and colour buttons use Windows Forms dialogs. OK
 * writes everything to Data, applies it to the main window and saves the XML, and every close
 * stores the window position.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Forms = System.Windows.Forms;

namespace TelePrompter
{
    /// <summary>
    /// The settings that nothing else in the program sets. The window works on copies, which OK
    /// gives to Data, applies and saves; Cancel leaves everything as it was.
    /// </summary>
    public partial class SettingsWindow : Window
    {
        private List<TextInfo> textItems;
        /// <summary>
        /// Stays -1 until the first selection, so StoreText has no script to write back before one
        /// is shown.
        /// </summary>
        private int shownText = -1;
        /// <summary>
        /// These initializers run before the constructor body, so they capture Data as it is when
        /// the window is created; fontInfo can be the very object Data holds.
        /// </summary>
        private System.Drawing.Font font = Data.font;
        private FontInfo fontInfo = Data.fontInfo;
        private Color textColor = Data.fontInfo.ColorBrush.Color;
        private Color bgColor = Data.bgColor;
        private Color markerColor = Data.markerColor;

        public SettingsWindow()
        {
            InitializeComponent();

            Left = Data.settingsWindowPosition.X;
            Top = Data.settingsWindowPosition.Y;
            Functions.LimitLocationToScreen(this);

            // Each TextInfo is copied, so edits touch only this list until OK hands it to Data.
            textItems = Data.textItems.Select(t => new TextInfo() { id = t.id, text = t.text, fromFile = t.fromFile, path = t.path }).ToList();
            // textItems is filled first, because this selection raises SelectionChanged and its
            // handler indexes textItems.
            textComboBox.SelectedIndex = Data.textIndex;

            // SelectedValue is the item's int Tag: 0 stands for the font's own line height, and
            // each LineHeight member, such as 12, is shown as 1.2.
            lineHeightComboBox.SelectedValuePath = "Tag";
            lineHeightComboBox.Items.Add(new ComboBoxItem() { Content = "默认", Tag = 0 });
            foreach (LineHeight lineHeight in Enum.GetValues(typeof(LineHeight)))
            {
                lineHeightComboBox.Items.Add(new ComboBoxItem() { Content = ((int)lineHeight / 10.0).ToString("0.0"), Tag = (int)lineHeight });
            }
            // A Data.lineHeight that matches no Tag leaves nothing selected; OK then keeps
            // Data.lineHeight.
            lineHeightComboBox.SelectedValue = Data.lineHeight;

            ShowFontAndColors();
            // The combo boxes' item order must follow their enums' order, because indices and
            // members are cast to each other here and in OK.
            alignmentComboBox.SelectedIndex = (int)Data.textAlignment;
            marginSlider.Value = Data.margin;
            markerLinesSlider.Value = Data.markerLines;
            transparencySlider.Value = Data.transparency;
            themeComboBox.SelectedIndex = (int)Data.theme;
            hudAnimationComboBox.SelectedIndex = (int)Data.hudAnimation;
            mirrorCheckBox.IsChecked = Data.mirror;
            endlessCheckBox.IsChecked = Data.endless;
            pauseOnMouseOverCheckBox.IsChecked = Data.pauseOnMouseOver;
            showPercentageCheckBox.IsChecked = Data.showPercentage;
        }

        #region Texts

        private void TextComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The fields still show the previous script, so they are written back before the index
            // moves. Editing script 1 and picking 3 saves the edits into textItems[1], then shows
            // textItems[3].
            StoreText();
            shownText = textComboBox.SelectedIndex;

            TextInfo textInfo = textItems[shownText];
            fromFileCheckBox.IsChecked = textInfo.fromFile;
            pathTextBox.Text = textInfo.path;
            scriptTextBox.Text = textInfo.text;
        }

        private void StoreText()
        {
            if (shownText < 0)
            {
                return;
            }

            TextInfo textInfo = textItems[shownText];
            textInfo.fromFile = fromFileCheckBox.IsChecked == true;
            textInfo.path = pathTextBox.Text;
            textInfo.text = scriptTextBox.Text;
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog() { Filter = "文本文件 (*.txt)|*.txt|所有文件|*.*" };

            if (dialog.ShowDialog(this) == true)
            {
                pathTextBox.Text = dialog.FileName;
                fromFileCheckBox.IsChecked = true;
            }
        }

        #endregion

        #region Font and colours

        private void FontButton_Click(object sender, RoutedEventArgs e)
        {
            using (Forms.FontDialog dialog = new Forms.FontDialog() { ShowEffects = false })
            {
                // Of the style, only bold reaches the dialog.
                dialog.Font = new System.Drawing.Font(fontInfo.FontFamily.Source, (float)fontInfo.Size, fontInfo.Weight == FontWeights.Bold ? System.Drawing.FontStyle.Bold : System.Drawing.FontStyle.Regular);

                if (dialog.ShowDialog() == Forms.DialogResult.OK)
                {
                    // converted as Data.ImportSettings converts the imported font
                    font = dialog.Font;
                    // Style and stretch go back to normal and the text colour stays, whatever font
                    // the dialog returned.
                    fontInfo = new FontInfo(new FontFamily(font.FontFamily.Name), font.Size, FontStyles.Normal, FontStretches.Normal,
                        font.Bold ? FontWeights.Bold : FontWeights.Normal, fontInfo.ColorBrush);
                    ShowFontAndColors();
                }
            }
        }

        private void ColorButton_Click(object sender, RoutedEventArgs e)
        {
            // One handler serves all three buttons; any sender other than the text and background
            // buttons counts as the marker button.
            Color color = sender == textColorButton ? textColor : sender == bgColorButton ? bgColor : markerColor;

            using (Forms.ColorDialog dialog = new Forms.ColorDialog() { FullOpen = true })
            {
                dialog.Color = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);

                if (dialog.ShowDialog() != Forms.DialogResult.OK)
                {
                    return;
                }
                color = Functions.ColorFromDrawingColor(dialog.Color);
            }

            if (sender == textColorButton) { textColor = color; }
            else if (sender == bgColorButton) { bgColor = color; }
            else { markerColor = color; }

            ShowFontAndColors();
        }

        private void ShowFontAndColors()
        {
            // Shows the pending values, not the ones the main window uses.
            fontTextBlock.Text = fontInfo.FontFamily.Source + ", " + fontInfo.Size + (fontInfo.Weight == FontWeights.Bold ? ", 粗体" : "");
            textColorButton.Background = new SolidColorBrush(textColor);
            bgColorButton.Background = new SolidColorBrush(bgColor);
            markerColorButton.Background = new SolidColorBrush(markerColor);
        }

        #endregion

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Writes back the shown script first, or its edits since the last switch would be
            // lost.
            StoreText();
            Data.textItems = textItems;

            Data.font = font;
            // When no font was picked, fontInfo is Data's own object, so this sets the colour on
            // it directly.
            fontInfo.ColorBrush = new SolidColorBrush(textColor);
            Data.fontInfo = fontInfo;
            Data.bgColor = bgColor;
            Data.markerColor = markerColor;

            Data.textAlignment = (Alignment)alignmentComboBox.SelectedIndex;
            Data.margin = (int)marginSlider.Value;
            Data.lineHeight = (int)(lineHeightComboBox.SelectedValue ?? Data.lineHeight);
            Data.markerLines = (int)markerLinesSlider.Value;
            Data.transparency = (int)transparencySlider.Value;
            Data.theme = (Theme)themeComboBox.SelectedIndex;
            Data.mirror = mirrorCheckBox.IsChecked == true;
            Data.endless = endlessCheckBox.IsChecked == true;
            Data.pauseOnMouseOver = pauseOnMouseOverCheckBox.IsChecked == true;
            Data.showPercentage = showPercentageCheckBox.IsChecked == true;

            // Applied before saving, so the file holds what the window shows. The HUD animation
            // goes through SetHudAnimation rather than through a Data assignment here.
            MainWindow.Current.SetHudAnimation((HudAnimation)hudAnimationComboBox.SelectedIndex);
            MainWindow.Current.ApplySettings();
            Functions.SetTheme();
            // Transparency is a percentage: 30 gives an opacity of 0.7.
            MainWindow.Current.Opacity = (100 - Data.transparency) / 100.0;
            InOut.SaveSettingsToXml();

            Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Runs on every close, whether through OK or not. The position reaches the file only
            // with the next SaveSettingsToXml.
            Data.settingsWindowPosition = new Point(Left, Top);
        }
    }
}
