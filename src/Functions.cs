using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace TelePrompter
{
    static class Functions
    {
        private static int messageId;

        #region HUD and messages

        /// <summary>
        /// Shows or hides the top and bottom panels as Data.hudAnimation says. Hiding waits until
        /// the mouse has rested for the 3 s of the main window's mouse move timer.
        /// </summary>
        public static void ShowNavigation(bool show)
        {
            MainWindow mw = MainWindow.Current;

            if (show == false && (DateTime.Now - mw.lastMoved).TotalSeconds < 3)
            {
                return;
            }

            string key = null;

            if (Data.hudAnimation == HudAnimation.Fade)
            {
                key = show ? "fadeIn" : "fadeOut";
            }
            else if (Data.hudAnimation == HudAnimation.Move)
            {
                key = show ? "moveIn" : "moveOut";
            }

            if (key != null)
            {
                ((Storyboard)mw.Resources[key]).Begin(mw);
            }
        }

        public static void SetVisible(UIElement element, bool visible)
        {
            element.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        public static void SetEnabled(UIElement element, bool enabled)
        {
            element.IsEnabled = enabled;
        }

        /// <summary>
        /// Runs the action once on the UI thread after the given time.
        /// </summary>
        public static void DelayCall(int milliseconds, Action action)
        {
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(milliseconds);
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                action();
            };
            timer.Start();
        }

        /// <summary>
        /// Shows the message on the main window for the given seconds; a newer message keeps its
        /// own time.
        /// </summary>
        public static void showMessage(string message, int seconds)
        {
            MainWindow mw = MainWindow.Current;
            int id = ++messageId;

            mw.messageText.Text = message;
            SetVisible(mw.messageTextBlock, true);

            DelayCall(seconds * 1000, () =>
            {
                if (id == messageId)
                {
                    SetVisible(mw.messageTextBlock, false);
                }
            });
        }

        #endregion

        #region Window and theme

        public static Color ColorFromDrawingColor(System.Drawing.Color color)
        {
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// A saved size larger than the screen is cut to the screen.
        /// </summary>
        public static void MakeWindowSmaller(Window window)
        {
            window.Width = Math.Min(window.Width, SystemParameters.VirtualScreenWidth);
            window.Height = Math.Min(window.Height, SystemParameters.VirtualScreenHeight);
        }

        /// <summary>
        /// A saved position off the screen is brought back onto it.
        /// </summary>
        public static void LimitLocationToScreen(Window window)
        {
            double right = SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth;
            double bottom = SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight;

            window.Left = Math.Max(SystemParameters.VirtualScreenLeft, Math.Min(window.Left, right - window.Width));
            window.Top = Math.Max(SystemParameters.VirtualScreenTop, Math.Min(window.Top, bottom - window.Height));
        }

        /// <summary>
        /// Colours the HUD panels: Dark as the XAML has them, or Light.
        /// </summary>
        public static void SetTheme()
        {
            MainWindow mw = MainWindow.Current;
            bool dark = Data.theme == Theme.Dark;
            Brush background = new SolidColorBrush(dark ? Color.FromArgb(0xAA, 0x00, 0x00, 0x00) : Color.FromArgb(0xAA, 0xFF, 0xFF, 0xFF));
            Brush foreground = dark ? Brushes.White : Brushes.Black;

            foreach (Border panel in new[] { mw.topPanel, mw.bottomPanel })
            {
                panel.Background = background;
                SetForeground(panel, foreground);
            }
        }

        private static void SetForeground(DependencyObject parent, Brush brush)
        {
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                if (child is Control control)
                {
                    control.Foreground = brush;
                }
                else if (child is TextBlock textBlock)
                {
                    textBlock.Foreground = brush;
                }

                if (child is DependencyObject element)
                {
                    SetForeground(element, brush);
                }
            }
        }

        #endregion

        #region Text box

        /// <summary>
        /// The line height in pixels: the one set by SetLineHeight, else the font's own.
        /// </summary>
        public static double GetLineHeight(TextBox textBox)
        {
            double lineHeight = TextBlock.GetLineHeight(textBox);

            return double.IsNaN(lineHeight) ? textBox.FontFamily.LineSpacing * textBox.FontSize : lineHeight;
        }

        public static void SetFont(TextBox textBox, FontInfo fontInfo)
        {
            textBox.FontFamily = fontInfo.FontFamily;
            textBox.FontSize = fontInfo.Size;
            textBox.FontStyle = fontInfo.Style;
            textBox.FontStretch = fontInfo.Stretch;
            textBox.FontWeight = fontInfo.Weight;
            textBox.Foreground = fontInfo.ColorBrush;
        }

        public static void SetTextColor(TextBox textBox, Color color)
        {
            textBox.Foreground = new SolidColorBrush(color);
        }

        public static void SetAlignment(TextBox textBox, Alignment alignment)
        {
            switch (alignment)
            {
                case Alignment.Center: textBox.TextAlignment = TextAlignment.Center; break;
                case Alignment.Right: textBox.TextAlignment = TextAlignment.Right; break;
                default: textBox.TextAlignment = TextAlignment.Left; break;
            }
        }

        public static void SetMargin(TextBox textBox, int margin)
        {
            textBox.Padding = new Thickness(margin, 0, margin, 0);
        }

        /// <summary>
        /// 0 is the font's own line height; any other value is tenths of it (LineHeight.LH12 is 1.2).
        /// </summary>
        public static void SetLineHeight(TextBox textBox, int lineHeight)
        {
            if (lineHeight == 0)
            {
                textBox.ClearValue(TextBlock.LineHeightProperty);
                textBox.ClearValue(TextBlock.LineStackingStrategyProperty);
                return;
            }

            TextBlock.SetLineHeight(textBox, textBox.FontFamily.LineSpacing * textBox.FontSize * lineHeight / 10.0);
            TextBlock.SetLineStackingStrategy(textBox, LineStackingStrategy.BlockLineHeight);
        }

        public static void SetMarkerAttribs(Border marker, TextBox textBox, int lines)
        {
            marker.Height = lines * GetLineHeight(textBox);
            SetVisible(marker, lines > 0);
        }

        public static void SetMarkerColor(Border marker, Color color)
        {
            marker.BorderBrush = new SolidColorBrush(color);
        }

        public static void SetBackgroundColor(Color color, bool save)
        {
            MainWindow.Current.Background = new SolidColorBrush(color);

            if (save)
            {
                Data.bgColor = color;
            }
        }

        /// <summary>
        /// Mirrors through the layout transform, since the scroll animates the render transform.
        /// </summary>
        public static void SetMirror(TextBox textBox, bool mirror)
        {
            textBox.LayoutTransform = mirror ? new ScaleTransform(-1, 1) : Transform.Identity;
        }

        #endregion

        #region Dialogs

        public static void OpenHelp()
        {
            if (File.Exists(Data.helpPath))
            {
                Process.Start(Data.helpPath);
            }
            else
            {
                showMessage("找不到帮助文件 " + Data.helpPath, 3);
            }
        }

        public static void OpenSettingsWindow()
        {
            SettingsWindow settingsWindow = new SettingsWindow();
            settingsWindow.Owner = MainWindow.Current;
            settingsWindow.ShowDialog();
        }

        /// <summary>
        /// Opens the info dialog over the main window; with activate the licence part is in front.
        /// </summary>
        public static void OpenInfoDialog(bool activate)
        {
            InfoDialog infoDialog = new InfoDialog(activate);
            infoDialog.Owner = MainWindow.Current;
            infoDialog.ShowDialog();
        }

        #endregion
    }
}
