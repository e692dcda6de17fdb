/*
 * This code runs a scrolling-text window. It loads one of five texts, either typed in or read from
 * a file that is watched for changes, into a text box on a canvas. A storyboard then animates the
 * Y of a transform named "translate", from the grid height up to a negative fraction of the text
 * height. Three dispatcher timers support it: one postpones layout after resizes, one calls
 * ShowNavigation(false) every three seconds, and one refreshes the progress label and position
 * slider every 100 ms. Scroll speed lives in Data.speed and is applied as the storyboard speed
 * ratio speed/20. Buttons, menu items and keyboard shortcuts mostly go through Item_Click, which
 * picks the action from the control's Tag.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace TelePrompter
{
    public partial class MainWindow
    {
        /// <summary>
        /// Time of the last layout pass made by ResizeRequest; size changes within two seconds of
        /// it are handed to resizeTimer instead.
        /// </summary>
        private DateTime lastResized;
        /// <summary>
        /// Set to the current time on every mouse move over the window.
        /// </summary>
        public DateTime lastMoved;
        /// <summary>
        /// Toggled by StartOrPause; the mouse enter and leave handlers set it first to decide which
        /// way the toggle goes.
        /// </summary>
        private bool paused;
        /// <summary>
        /// Set by Reset and cleared when scrolling starts, so loopCompleted ignores completions
        /// that happen after a reset.
        /// </summary>
        private bool resetted;
        /// <summary>
        /// Incremented by each StartScrolling call and zeroed by ResizeRequest; a completed
        /// storyboard restarts the loop only if its captured id still equals this value.
        /// </summary>
        private int animationID;
        private DispatcherTimer resizeTimer;
        private DispatcherTimer mouseMoveTimer;
        private DispatcherTimer secondsTimer;
        /// <summary>
        /// A single animation shared by every storyboard; StartScrolling overwrites its From, To
        /// and Duration each time.
        /// </summary>
        private DoubleAnimation anim = new DoubleAnimation();
        /// <summary>
        /// The current scroll storyboard; it stays null until scrolling first starts, and Reset,
        /// UpdatePercentageLabel and the sliders check for that.
        /// </summary>
        private Storyboard sb;
        /// <summary>
        /// Set in the constructor so other classes can reach the window instance.
        /// </summary>
        public static MainWindow Current;
        private int delta;
        /// <summary>
        /// Last computed progress, kept in the range 0 to 100.
        /// </summary>
        private int percent;
        /// <summary>
        /// Divisor for the speed ratio: speed 20 plays at normal rate, 40 at double rate, 10 at
        /// half rate.
        /// </summary>
        private const int ratioQuotient = 20;
        private double scrollHeight;
        /// <summary>
        /// Unscaled length of the current scroll; every percentage and seek is computed against it,
        /// as Ticks/100*percent.
        /// </summary>
        private TimeSpan totalTime;
        private FileSystemWatcher watcher;
        /// <summary>
        /// Set by OnChanged so a reload caused by a file change shows no loading message; cleared
        /// again after a successful file load.
        /// </summary>
        private bool noLoadingMessage;
        private bool dataImported;
        /// <summary>
        /// Used by OnChanged to run LoadText on the dispatcher thread.
        /// </summary>
        private delegate void LoadTextDelegate();
        /// <summary>
        /// Tracks whether the navigation has faded out; the fade storyboards' Completed handlers
        /// set it.
        /// </summary>
        private bool fadedOut;
        /// <summary>
        /// Set on every size change; while it is true the label shows dashes and the position
        /// slider is not moved, and StartScrolling clears it 250 ms after starting.
        /// </summary>
        private bool resized;
        /// <summary>
        /// True only while UpdatePercentageLabel writes the position slider, so slider_ValueChanged
        /// does not seek in answer to its own update.
        /// </summary>
        private bool sliderIsBeingMoved;

        public MainWindow()
        {
            // Current is assigned before InitializeComponent, so it is already set while the XAML
            // loads.
            Current = this;
            DataContext = this;
            InitializeComponent();

            // Both start invisible; PrepareTextBoxAndCanvas sets the text box opacity back to 1.
            textBox.Opacity = 0;
            grid.Opacity = 0;

            resizeTimer = new DispatcherTimer();
            // Each tick calls ResizeRequest again, which stops the timer once two seconds have
            // passed since the last layout.
            resizeTimer.Tick += (sender, e) => { ResizeRequest(); };
            resizeTimer.Interval = TimeSpan.FromMilliseconds(1000);

            mouseMoveTimer = new DispatcherTimer();
            mouseMoveTimer.Tick += (sender, e) => { Functions.ShowNavigation(false); };
            mouseMoveTimer.Interval = TimeSpan.FromMilliseconds(3000);

            MouseWheel += MainWindow_MouseWheel;

            secondsTimer = new DispatcherTimer();
            secondsTimer.Tick += (sender, e) => { UpdatePercentageLabel(); };
            // Drives UpdatePercentageLabel ten times a second for as long as the window lives.
            secondsTimer.Interval = TimeSpan.FromMilliseconds(100);

            watcher = new FileSystemWatcher();
            // The watcher has no path until LoadText sets Path and Filter for a text read from a
            // file; changes, deletions and renames all lead to a reload.
            watcher.NotifyFilter = NotifyFilters.LastAccess | NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.DirectoryName;
            watcher.Changed += new FileSystemEventHandler(OnChanged);
            watcher.Deleted += new FileSystemEventHandler(OnChanged);
            watcher.Renamed += new RenamedEventHandler(OnChanged);

            // Sets the default frame rate of every timeline to 25 fps; StartScrolling clears it to
            // null on its own storyboard, so only the scroll is free of the cap.
            Timeline.DesiredFrameRateProperty.OverrideMetadata(
                typeof(Timeline),
                new FrameworkPropertyMetadata { DefaultValue = 25 });

            // The trial banner stays hidden until the delayed license check in Window_Loaded
            // decides whether to show it.
            Functions.SetVisible(trialVersionBanner, false);
        }

        /// <summary>
        /// Creates the data folder if needed, loads settings and restores the layout. It then fades
        /// in at 500 ms, checks the license and applies settings at 1000 ms, and starts the timers
        /// right away.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //
            // make sure the settings file is available, if not create foder 
            //
            if (!new DirectoryInfo(Data.dataFolder).Exists)
            {
                try
                {
                    Directory.CreateDirectory(Data.dataFolder);
                }
                catch (Exception ex)
                {
                    // A failure is only reported; loading continues, and later saves may fail as
                    // well.
                    MessageBox.Show("无法创建设置文件的文件夹:" + Environment.NewLine + Data.dataFolder + Environment.NewLine + ex.ToString(), "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                }

            }

            //
            // Import old data or load settings
            //
            dataImported = Data.ImportSettings();

            // ImportSettings returning true means older data was brought in; only otherwise are
            // the normal settings loaded, and the import case is finished after five seconds
            // below.
            if (dataImported == false)
            {
                Data.LoadSettings();
            }
            //
            // set window position and layout
            //
            if (Data.windowSize.Width > 0)
            {
                // Position, size, opacity and pin state are restored only when a width above zero
                // was saved; otherwise the window keeps its XAML layout.
                Left = Data.position.X;
                Top = Data.position.Y;

                Width = Data.windowSize.Width;
                Height = Data.windowSize.Height;

                // Transparency is a percentage; for example, 30 gives an opacity of (100-30)/100 =
                // 0.7.
                Opacity = (100 - Data.transparency) / 100.0;
                Topmost = Data.topmost;
                EnableTopmostState(Data.topmost);

                // The window is made smaller first and then kept on screen, so the clamp works
                // with the final size.
                Functions.MakeWindowSmaller(this);
                Functions.LimitLocationToScreen(this);
            }

            Functions.SetTheme();
            CheckButtonForTextIndex();
            // Setting the slider raises slider_ValueChanged, which writes the value back to
            // Data.speed; no storyboard exists yet, so no speed ratio is set.
            speedSlider.Value = Data.speed;

            //
            // load content
            //
            Functions.DelayCall(500, () =>
            {
                Storyboard sb = this.Resources["fadeInOnStart"] as Storyboard;
                sb.Begin();
            });

            //
            // load text and apply settings
            //
            Functions.DelayCall(1000, () =>
            {
                // The license is checked before ApplySettings, because LoadText depends on
                // IsActivated and DaysLeft.
                License.Validate();

                if (License.DaysLeft < 1)
                {
                    trialVersionTextBlock.Text = "试用版已过期";
                }
                else
                {
                    trialVersionTextBlock.Text = string.Format("试用版 - 还剩 {0} 天", License.DaysLeft);
                }

                // The banner shows whenever the license is not activated, whatever the number of
                // days left.
                Functions.SetVisible(trialVersionBanner, License.IsActivated == false);

                MainWindow.Current.ApplySettings();
            });

            //
            // show info dialog when data were imported
            //
            if (dataImported)
            {
                // Five seconds later, the info dialog is shown and the old settings file is
                // renamed to a backup name. The rename is allowed to fail silently, for example
                // when the backup already exists. The settings are then written as XML.
                Functions.DelayCall(5000, () =>
                {
                    InfoDialog iw = new InfoDialog();
                    iw.Show();

                    try
                    {
                        File.Move(Data.settingsPath, Data.settingsPath.Replace("settings.dat", "settings_bk.dat"));
                    }
                    catch { }

                    InOut.SaveSettingsToXml(null);
                });
            }

            //
            // start timers
            //
            secondsTimer.Start();
            // The timers start at the end of Window_Loaded and are not started again anywhere else
            // in this window.
            mouseMoveTimer.Start();
        }

        /// <summary>
        /// Marks the text button for Data.textIndex; 0 and any value outside 1 to 4 select button1.
        /// </summary>
        private void CheckButtonForTextIndex()
        {
            switch (Data.textIndex)
            {
                default: button1.IsChecked = true; break;
                case 1: button2.IsChecked = true; break;
                case 2: button3.IsChecked = true; break;
                case 3: button4.IsChecked = true; break;
                case 4: button5.IsChecked = true; break;
            }
        }

        /// <summary>
        /// Gives other classes access to the topPanel element.
        /// </summary>
        public System.Windows.Controls.Border TopPanel
        {
            get
            {
                return topPanel;
            }
        }

        #region Layout
        /// <summary>
        /// Start resize timer and show the navigation
        /// </summary>
        private void WindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Each size change lays out at once or postpones the layout, shows the navigation, and
            // marks the progress as unreliable until scrolling restarts.
            ResizeRequest();
            Functions.ShowNavigation(true);
            resized = true;
        }

        /// <summary>
        /// For example, with the last layout at t=-5 s, a change at t=0 lays out at once and sets
        /// lastResized to 0. A change at t=0.5 starts the timer. Its tick at 1.5 s finds less than
        /// two seconds gone and does nothing; the tick at 2.5 s lays out and stops the timer.
        /// </summary>
        private void ResizeRequest()
        {
            TimeSpan ts = new TimeSpan(DateTime.Now.Ticks - lastResized.Ticks);

            if (ts.TotalSeconds < 2)
            {
                if (resizeTimer.IsEnabled == false)
                {
                    resizeTimer.Start();
                }
            }
            else
            {
                // if resize timer was used
                resizeTimer.Stop(); // kill resize timer
                lastResized = DateTime.Now;
                // Zeroing the id means the running storyboard's captured id no longer matches, so
                // its completion does not restart an endless loop.
                animationID = 0;
                PrepareTextBoxAndCanvas();
            }
        }

        /// <summary>
        /// Sizes the text box to the canvas width and to one more line than it holds. For example,
        /// 40 lines at 30 px gives 40*30+30 = 1230 px for both text box and canvas. It then makes
        /// the text visible and blocks the UI thread for 100 ms on each call.
        /// </summary>
        private void PrepareTextBoxAndCanvas()
        {
            textBox.Width = canvas.ActualWidth;
            canvas.Height = textBox.Height = textBox.LineCount * Functions.GetLineHeight(textBox) + Functions.GetLineHeight(textBox);
            textBox.Opacity = 1;

            Thread.Sleep(100);
        }

        #endregion

        #region Animation / MouseWheel

        /// <summary>
        /// Progress is ceil(current/total*100) capped at 100; for example, 12.3 s of a 60 s scroll
        /// gives ceil(20.5) = 21%.
        /// </summary>
        private void UpdatePercentageLabel()
        {
            if (sb == null)
            {
                return;
            }

            TimeSpan? currentTime = sb.GetCurrentTime(this) ?? TimeSpan.FromSeconds(0);

            // When the storyboard has no current time, the ?? turns that into zero and the label
            // is hidden.
            if (currentTime == null || currentTime.Value.Ticks <= 0)
            {
                percentageLabel.Visibility = Visibility.Collapsed;
                return;
            }

            double total = totalTime.TotalSeconds;
            double current = currentTime.Value.TotalSeconds;

            percent = (int)Math.Ceiling(current / total * 100);

            if (percent > 100)
            {
                percent = 100;
            }

            percentageLabel.Text = resized ? "---" : percent.ToString() + "%";

            if (Data.showPercentage == true)
            {
                percentageLabel.Visibility = Visibility.Visible;
            }

            // The flag brackets the slider write so the change handler can tell it apart from a
            // user drag.
            sliderIsBeingMoved = true;

            if (!resized)
            {
                positionSlider.Value = percent;
            }

            sliderIsBeingMoved = false;
        }

        /// <summary>
        /// Stores the chosen animation, then plays the moveIn and fadeIn storyboards.
        /// </summary>
        internal void SetHudAnimation(HudAnimation hudAnimation)
        {
            Data.hudAnimation = hudAnimation;

            Storyboard sbMoveIn = this.Resources["moveIn"] as Storyboard;
            sbMoveIn.Begin();

            Storyboard sbFadeIn = this.Resources["fadeIn"] as Storyboard;
            sbFadeIn.Begin();
        }

        private void StartScrolling(bool repeat, int percent = 0)
        {
            animationID++;

            resetted = false;

            PrepareTextBoxAndCanvas();

            scrollHeight = -textBox.ActualHeight;

            // The scroll stops at 89% of the text height when a line height is set, and at 99%
            // otherwise.
            int reductionPercentage = Data.lineHeight > 0 ? 89 : 99;

            scrollHeight = scrollHeight / 100 * reductionPercentage;

            double from = grid.ActualHeight;

            double textBoxHeight = textBox.ActualHeight;

            // A text shorter than the window is timed as if it were window-high, so short texts
            // still take window height divided by line height seconds.
            if (textBoxHeight < this.ActualHeight)
            {
                textBoxHeight = this.ActualHeight;
            }

            double totalSeconds = textBoxHeight / Functions.GetLineHeight(textBox);

            totalTime = TimeSpan.FromSeconds(totalSeconds);

            anim.From = from;
            anim.To = scrollHeight;
            anim.Duration = new Duration(totalTime);

            sb = new Storyboard();
            // With FillBehavior.Stop the transform falls back to its base value when the
            // storyboard ends or is stopped.
            sb.FillBehavior = FillBehavior.Stop;

            Timeline.SetDesiredFrameRate(sb, null);

            Storyboard.SetTargetName(anim, "translate");
            Storyboard.SetTargetProperty(anim, new PropertyPath(TranslateTransform.YProperty));

            sb.Children.Add(anim);

            // The handler gets the id this storyboard was created with, so a stale completion
            // does not restart the scroll.
            int id = animationID;
            sb.Completed += (sender, e) => { loopCompleted(sender, e, id); };

            // Starting it as controllable is what lets Pause, Resume, Seek and SetSpeedRatio act
            // on it through this window.
            sb.Begin(this, true);

            double ratio = Data.speed / (double)ratioQuotient;

            sb.SetSpeedRatio(this, ratio);

            // A start percentage seeks into the scroll; for example, 25 of 41 s seeks to 10.25 s.
            if (percent > 0)
            {
                TimeSpan skipTime = new TimeSpan((totalTime.Ticks / 100) * percent);
                sb.SeekAlignedToLastTick(this, skipTime, System.Windows.Media.Animation.TimeSeekOrigin.BeginTime);
            }

            startButton.Content = startButton2.Content = '\uE103';
            startStopTextBlock.Text = '\uE103'.ToString();

            // Clearing the flag 250 ms later lets the progress label and slider resume after the
            // restart.
            Functions.DelayCall(250, () =>
            {
                resized = false;
            });
        }

        /// <summary>
        /// Endless mode restarts only if this storyboard is still the current one by id; otherwise
        /// the text is reported done and reset.
        /// </summary>
        private void loopCompleted(object sender, EventArgs e, int id)
        {
            if (resetted)
            {
                return;
            }

            if (Data.endless == true)
            {
                if (id == animationID)
                {
                    StartScrolling(true);
                }
            }
            else
            {
                Functions.showMessage("文本 " + (Data.textIndex + 1) + " 完成", 2);
                Reset();
            }
        }

        /// <summary>
        /// Each wheel event changes speed by exactly one step, whatever the size of the delta:
        /// rolling down (negative Delta) slows, rolling up speeds up, kept within the slider range.
        /// </summary>
        private void MainWindow_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            delta = -e.Delta;
            int speed = (int)speedSlider.Value;

            if (delta > 0)
            {
                speed--;
            }
            else
            {
                speed++;
            }

            if (speed > speedSlider.Maximum)
            {
                speed = (int)speedSlider.Maximum;
            }

            if (speed < speedSlider.Minimum)
            {
                speed = (int)speedSlider.Minimum;
            }

            speedSlider.Value = speed;

            Functions.ShowNavigation(true);
        }

        /// <summary>
        /// Acts only while a storyboard is active, pausing or resuming it according to the paused
        /// flag and updating the glyph on both start buttons.
        /// </summary>
        private void StartOrPause()
        {
            if (sb == null || sb.GetCurrentState(this) != ClockState.Active)
            {

            }
            else
            {
                if (paused == true)
                {
                    sb.Resume(this);

                    startButton.Content = startButton2.Content = '\uE103';
                    startStopTextBlock.Text = '\uE103'.ToString();
                }
                else
                {
                    sb.Pause(this);

                    startButton.Content = startButton2.Content = '\uE102';
                    startStopTextBlock.Text = '\uE102'.ToString();
                }

                paused = !paused;
            }
        }

        /// <summary>
        /// Does nothing before the first scroll. Otherwise it stops the storyboard so the transform
        /// returns to its base value, then places the text below the top panel. The height is
        /// LineCount times line height plus LineCount, for example 40*30+40 = 1240.
        /// </summary>
        private void Reset()
        {
            if (sb == null)
            {
                return;
            }

            resetted = true;
            sb.Stop(this);

            textBox.Width = canvas.ActualWidth;
            canvas.Height = textBox.Height = textBox.LineCount * Functions.GetLineHeight(textBox) + textBox.LineCount;

            System.Windows.Controls.Canvas.SetTop(textBox, topPanel.ActualHeight);

            startButton.Content = startButton2.Content = '\uE102';
        }

        /// <summary>
        /// Speed changes apply live to the running storyboard. Position changes create a storyboard
        /// if there is none and then seek to the chosen percentage, except when
        /// UpdatePercentageLabel made the change.
        /// </summary>
        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (sender == speedSlider)
            {
                Data.speed = (int)speedSlider.Value;

                if (sb != null)
                {
                    sb.SetSpeedRatio(this, Data.speed / (double)ratioQuotient);
                }
            }
            if (sender == positionSlider)
            {
                int skipTo = (int)positionSlider.Value;

                if (sb == null)
                {
                    StartScrolling(false);
                }

                if (sliderIsBeingMoved)
                {

                }
                else
                {
                    TimeSpan skipTime = new TimeSpan((totalTime.Ticks / 100) * skipTo);
                    sb.SeekAlignedToLastTick(this, skipTime, System.Windows.Media.Animation.TimeSeekOrigin.BeginTime);
                }
            }
        }

        #endregion

        #region Window Functions

        /// <summary>
        /// Make window draggable by clicking on main grid
        /// </summary>
        private void grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the window be dragged by pressing the left button on the grid.
            DragMove();
        }

        /// <summary>
        /// toggle topmost state
        /// </summary>
        private void topMostButton_Click(object sender, RoutedEventArgs e)
        {
            Data.topmost = !Data.topmost;
            EnableTopmostState(Data.topmost);
        }

        /// <summary>
        /// Applies the pin state to the window and picks its button glyph; Data.topmost is not
        /// changed here.
        /// </summary>
        internal void EnableTopmostState(bool topMost)
        {
            Topmost = topMost;

            topMostButton.Content = topMost ? '\uE196' : '\uE141';
        }

        private void maximizeButton_Click(object sender, RoutedEventArgs e)
        {
            // While maximized the pin button is hidden, since pinning is offered only in the
            // normal state.
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;

            if (WindowState == WindowState.Maximized)
            {
                maximizeButton.Content = '\uE1D8';
                topMostButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                maximizeButton.Content = '\uE1D9';
                topMostButton.Visibility = Visibility.Visible;
            }
        }

        private void Window_MouseEnter(object sender, MouseEventArgs e)
        {
            Functions.ShowNavigation(true);

            // paused is forced to false before the toggle so that entering always pauses; leaving
            // forces true so it resumes. Neither runs while maximized.
            if (Data.pauseOnMouseOver && this.WindowState != WindowState.Maximized)
            {
                paused = false;
                StartOrPause();
            }
        }

        private void Window_MouseLeave(object sender, MouseEventArgs e)
        {
            Functions.ShowNavigation(false);

            if (Data.pauseOnMouseOver && this.WindowState != WindowState.Maximized)
            {
                paused = true;
                StartOrPause();
            }
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            lastMoved = DateTime.Now;

            // Brings the navigation back once it has faded out.
            if (fadedOut)
            {
                Functions.ShowNavigation(true);
            }
        }

        /// <summary>
        /// Shortcuts pass the matching button as sender so Item_Click acts on its Tag; the null
        /// event args are fine because Item_Click does not read them. Each key is checked on its
        /// own.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Reset
            if (e.Key == Key.R || e.Key == Key.Escape)
            {
                Item_Click(resetButton, null);
            }

            // open settings
            if (e.Key == Key.T)
            {
                Item_Click(settingsButton, null);
            }

            // start/pause
            if (e.Key == Key.S)
            {
                Item_Click(startButton, null);
            }

            // inc/dec speed
            if (e.Key == Key.Right || e.Key == Key.PageUp)
            {
                if (speedSlider.Value < speedSlider.Maximum)
                {
                    // Changing the slider raises slider_ValueChanged, which updates Data.speed and
                    // the speed ratio.
                    speedSlider.Value += 1;
                }
            }
            if (e.Key == Key.Left || e.Key == Key.PageDown)
            {
                if (speedSlider.Value > speedSlider.Minimum)
                {
                    speedSlider.Value -= 1;
                }
            }

            // text 1..5
            if (e.Key == Key.D1 || e.Key == Key.NumPad1)
            {
                TextIndexChanged(0);
            }
            if (e.Key == Key.D2 || e.Key == Key.NumPad2)
            {
                TextIndexChanged(1);
            }
            if (e.Key == Key.D3 || e.Key == Key.NumPad3)
            {
                TextIndexChanged(2);
            }
            if (e.Key == Key.D4 || e.Key == Key.NumPad4)
            {
                TextIndexChanged(3);
            }
            if (e.Key == Key.D5 || e.Key == Key.NumPad5)
            {
                TextIndexChanged(4);
            }

            if (e.Key == Key.F)
            {
                maximizeButton_Click(this, null);
            }
        }

        #endregion

        #region Text etc

        /// <summary>
        /// Resets first, so the old scroll is stopped before font, margin, line height and colors
        /// change. It then loads the text and sizes the text box.
        /// </summary>
        public void ApplySettings()
        {
            Reset();

            Functions.SetFont(textBox, Data.fontInfo);
            Functions.SetAlignment(textBox, Data.textAlignment);
            Functions.SetMargin(textBox, Data.margin);
            Functions.SetLineHeight(textBox, Data.lineHeight);
            Functions.SetMarkerAttribs(markerBorder, textBox, Data.markerLines);
            Functions.SetBackgroundColor(Data.bgColor, false);
            Functions.SetTextColor(textBox, Data.fontInfo.ColorBrush.Color);
            Functions.SetMarkerColor(markerBorder, Data.markerColor);
            Functions.SetMirror(textBox, Data.mirror);

            CheckButtonForTextIndex();
            LoadText();

            PrepareTextBoxAndCanvas();
        }

        private void LoadText()
        {
            // Once the trial is over and the license is not activated, a fixed notice replaces the
            // text and nothing is loaded.
            if (License.IsActivated == false && License.DaysLeft < 1)
            {
                textBox.Text = "\r\n* * *\r\n\r\n感谢您试用 TelePrompter\r\n\r\n试用期已过\r\n\r\n请访问 www.vendor.example\r\n\r\n* * *";
                Functions.showMessage("试用期已过", 3);
                return;
            }

            // An empty list is filled with five numbered placeholder texts, so textIndex 0 to 4
            // can be used as a list index.
            if (Data.textItems.Count == 0)
            {
                for (int i = 0; i < 5; i++)
                {
                    Data.textItems.Add(new TextInfo() { id = i, text = "这是文本 " + (i + 1) });
                }
            }

            TextInfo textInfo = Data.textItems[Data.textIndex];

            //
            // show loading message
            //
            if (noLoadingMessage == false)
            {
                Functions.showMessage("正在加载文本 " + (Data.textIndex + 1) + (textInfo.fromFile ? " 从文件" : ""), 2);
            }

            //
            // load text file
            //
            if (textInfo.fromFile == true)
            {
                // An empty path or a missing file leaves the text box holding whatever text it had
                // before.
                if (!string.IsNullOrEmpty(textInfo.path))
                {
                    FileInfo fileInfo = new FileInfo(textInfo.path);

                    if (fileInfo.Exists == true)
                    {
                        try
                        {
                            // Encoding.Default is the system code page on .NET Framework; read
                            // errors are swallowed, and the watcher is still set on the file.
                            using (StreamReader sr = new StreamReader(textInfo.path, System.Text.Encoding.Default))
                            {
                                string content = sr.ReadToEnd();
                                textBox.Text = content;
                            }
                        }
                        catch { }

                        // The watcher follows only this file's name inside its directory.
                        watcher.Path = fileInfo.DirectoryName;
                        watcher.Filter = fileInfo.Name;
                        watcher.EnableRaisingEvents = true;
                        noLoadingMessage = false;
                    }
                    else
                    {
                        Functions.showMessage("无法访问文本文件 " + fileInfo.FullName, 2);
                    }
                }
            }
            else
            {
                try
                {
                    textBox.Text = textInfo.text;
                }
                catch { }

                // A typed-in text turns the watcher off, so edits to an earlier file no longer
                // reload.
                watcher.EnableRaisingEvents = false;
            }

            //
            // show error message
            //
            if (String.IsNullOrWhiteSpace(textBox.Text))
            {
                // This check runs after every branch, so an empty result gets a warning whatever
                // its source.
                Functions.showMessage("无法显示文本 - 请检查设置", 3);
            }
        }

        /// <summary>
        /// FileSystemWatcher raises events off the UI thread; Invoke runs LoadText on the
        /// dispatcher and waits for it.
        /// </summary>
        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            noLoadingMessage = true;
            this.Dispatcher.Invoke(new LoadTextDelegate(LoadText));
        }

        private void SkipButton_Click(object sender, RoutedEventArgs e)
        {
            // The button's caption is the percentage itself, for example "50"; with no storyboard
            // the scroll starts at that point, otherwise it seeks there.
            int skipTo = int.Parse(((System.Windows.Controls.Button)sender).Content.ToString());

            TimeSpan skipTime = new TimeSpan((totalTime.Ticks / 100) * skipTo);

            if (sb == null)
            {
                StartScrolling(false, skipTo);
                return;
            }

            sb.SeekAlignedToLastTick(this, skipTime, System.Windows.Media.Animation.TimeSeekOrigin.BeginTime);
        }
        #endregion

        #region App events

        /// <summary>
        /// Saves size and position as whole numbers and writes the XML settings, then shuts the
        /// application down 500 ms later.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //
            // save data
            //
            Data.windowSize = new Size((int)this.ActualWidth, (int)this.ActualHeight);
            Data.position = new Point((int)Left, (int)Top);
            InOut.SaveSettingsToXml(null);

            //
            // exit app
            //
            Functions.DelayCall(500, () =>
            {
                Application.Current.Shutdown();
            });
        }

        #endregion

        #region Timers and Animations

        private void FadeIn_Completed(object sender, EventArgs e)
        {
            fadedOut = false;
        }

        private void FadeOut_Completed(object sender, EventArgs e)
        {
            fadedOut = true;
        }

        /// <summary>
        /// Selects the text, resets, reloads and sizes it, then always starts scrolling from the
        /// beginning.
        /// </summary>
        private void TextIndexChanged(int id)
        {
            Data.textIndex = id;
            CheckButtonForTextIndex();
            Reset();
            LoadText();
            PrepareTextBoxAndCanvas();

            StartScrolling(false);
        }

        /// <summary>
        /// Reloads the current text so the trial notice is replaced or applied, then updates the
        /// banner.
        /// </summary>
        public void ActivationStateChanged()
        {
            TextIndexChanged(Data.textIndex);

            Functions.SetVisible(trialVersionBanner, License.IsActivated == false);
        }

        #endregion

        #region Context Menu Events

        /// <summary>
        /// Marks the menu item for the current text; no item is checked if textIndex is outside 0
        /// to 4.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            text1MenuItem.IsChecked = Data.textIndex == 0;
            text2MenuItem.IsChecked = Data.textIndex == 1;
            text3MenuItem.IsChecked = Data.textIndex == 2;
            text4MenuItem.IsChecked = Data.textIndex == 3;
            text5MenuItem.IsChecked = Data.textIndex == 4;
        }

        /// <summary>
        /// The tag is read by exact type; any sender that is not a MenuItem or RadioButton is cast
        /// to Button. Each tag is compared on its own.
        /// </summary>
        private void Item_Click(object sender, RoutedEventArgs e)
        {
            Type senderType = sender.GetType();
            string tag = null;

            if (senderType == typeof(System.Windows.Controls.MenuItem))
            {
                tag = ((System.Windows.Controls.MenuItem)sender).Tag.ToString();
            }
            else if (senderType == typeof(System.Windows.Controls.RadioButton))
            {
                tag = ((System.Windows.Controls.RadioButton)sender).Tag.ToString();
            }
            else
            {
                tag = ((System.Windows.Controls.Button)sender).Tag.ToString();
            }

            if (tag == "reset") { Reset(); }
            if (tag == "start")
            {
                // Starting clears the reset flag. An active storyboard is paused or resumed;
                // otherwise a new scroll starts from the top.
                resetted = false;

                if (sb != null && sb.GetCurrentState(this) == ClockState.Active)
                {
                    StartOrPause();
                }
                else
                {
                    StartScrolling(false);
                }
            }

            if (tag == "settings") { Functions.OpenSettingsWindow(); }

            if (tag == "text1") { TextIndexChanged(0); }
            if (tag == "text2") { TextIndexChanged(1); }
            if (tag == "text3") { TextIndexChanged(2); }
            if (tag == "text4") { TextIndexChanged(3); }
            if (tag == "text5") { TextIndexChanged(4); }

            if (tag == "help") { Functions.OpenHelp(); }

            if (tag == "info") { Functions.OpenInfoDialog(false); }

            if (tag == "pin") { topMostButton_Click(this, null); }

            if (tag == "maximize") { maximizeButton_Click(this, null); }

            if (tag == "exit") { this.Close(); }

            // Opens the purchase address with the system's default handler.
            if (tag == "buy") { Process.Start(Data.buyUrl); }
            if (tag == "activate") { Functions.OpenInfoDialog(true); }
        }
        #endregion

    }
}
