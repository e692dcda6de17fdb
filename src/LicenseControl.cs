/*
 * Manages the program's license activation screen: it shows trial or full-version state, activates
 * a license key online against a server, accepts an offline activation key, and releases a license
 * from this computer. SetActivatedState is the hub that EvaluateString,
 * ApplyOfflineActivation_Click and RemoveLicense call; it sets License.IsActivated and
 * License.IsExpired, restyles the key box, updates the InfoDialog status and then notifies
 * MainWindow. Both server calls use the same pattern: a WebClient download plus a
 * CancellationTokenSource timer that calls CancelAsync, so a timeout surfaces as an exception in
 * the awaited task. Settings are written with InOut.SaveSettingsToXml only after the Data codes
 * have been updated.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;

namespace TelePrompter {
    public partial class LicenseControl : UserControl {
        /// <summary>
        /// Placeholder prompt for the activation key box. KeyStructureIsValid treats it as empty
        /// input, SetTextBoxColor greys it, and ActivationKeyTextBox_GotFocus clears it.
        /// </summary>
        private string emptyKey = "在此处输入/粘贴激活密钥";
        #region license load and read
        /// <summary>
        /// The remove-license and connecting blocks start hidden. Only SetActivatedState(true) and
        /// ApplyKeyButton_Click make them visible.
        /// </summary>
        public LicenseControl() {
            InitializeComponent();
            Functions.SetVisible(removeLicenseBlock, false);
            Functions.SetVisible(connectingBlock, false);
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            // Visibility etc. should work also without this
        }
        /// <summary>
        /// Switches every license-related control between the full and trial looks. It is the only
        /// place in this control that sets License.IsActivated, so callers must fill
        /// Data.licenseCode before calling it, because the key box is refilled from that field.
        /// </summary>
        internal void SetActivatedState(bool activate) {
            if (activate) {
                InfoDialog.Current.activationStatusLabel.Text = "完整版本 - 程序已激活";
                Functions.SetVisible(InfoDialog.Current.activationStatusIcon,true);
                licenseKeyLabel.Text = "许可证密钥";
                licenseKeyTextBox.Text = string.IsNullOrEmpty(Data.licenseCode) ? Data.emptyCode : Data.licenseCode;
                licenseKeyTextBox.Background = Brushes.Green;
                licenseKeyTextBox.Foreground = Brushes.White;
                licenseKeyTextBox.IsReadOnly = true;
                licenseKeyTextBox.IsTabStop = false;
                Functions.SetVisible(applyKeyButton,false);
                Functions.SetVisible(buyBlock,false);
                Functions.SetVisible(removeLicenseBlock,true);
                Functions.SetVisible(offLineBlock,false);
                License.IsExpired = false;
                License.IsActivated = true;
            } else {
                // DaysLeft 0 or below marks the trial as expired. For example, 5 shows "5 days
                // left" and leaves IsExpired untouched.
                if (License.DaysLeft < 1) {
                    InfoDialog.Current.activationStatusLabel.Text = "您的试用版已过期";
                    License.IsExpired = true;
                } else {
                    InfoDialog.Current.activationStatusLabel.Text = $"试用版 - 还剩 {License.DaysLeft} 天";
                }
                Functions.SetVisible(InfoDialog.Current.activationStatusIcon, false);
                licenseKeyLabel.Text = "在此处输入/粘贴您的许可证密钥:";
                // The box is filled from Data.licenseCode before the next lines clear it. A failed
                // or removed activation therefore still shows the last code, or Data.emptyCode if
                // none was stored.
                licenseKeyTextBox.Text = string.IsNullOrEmpty(Data.licenseCode) ? Data.emptyCode : Data.licenseCode;
                licenseKeyTextBox.Background = Brushes.LightGoldenrodYellow;
                licenseKeyTextBox.Foreground = Brushes.Black;
                licenseKeyTextBox.IsReadOnly = false;
                licenseKeyTextBox.IsTabStop = true;
                Functions.SetVisible(applyKeyButton, true);
                Functions.SetVisible(buyBlock, true);
                Functions.SetVisible(removeLicenseBlock, false);
                Functions.SetVisible(offLineBlock, true);
                Data.licenseCode = string.Empty;
                Data.activationCode = string.Empty;
                License.IsActivated = false;
            }
            // Runs after the Foreground assignments above and overrides them. If the box holds a
            // placeholder, the text turns Silver even on the green activated background.
            SetTextBoxColor(licenseKeyTextBox);
            // Called last, so MainWindow sees the License flags already updated.
            MainWindow.Current.ActivationStateChanged();
        }
        private void ApplyKeyButton_Click(object sender, RoutedEventArgs e) {
            if (!InfoDialog.Current.InternetAvailable) {
                MessageBox.Show("请检查您的网络连接", "无法继续", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // The network check and the length check happen before any UI is disabled, so a
            // rejected key leaves the box editable.
            if (!KeyStructureIsValid(licenseKeyTextBox)) { return; }
            // Only capital O is replaced. For example, "AO1" becomes "A01", while a lowercase "o"
            // is kept.
            licenseKeyTextBox.Text = licenseKeyTextBox.Text.Replace("O", "0"); // never an O in license code
            Functions.SetEnabled(licenseKeyTextBox, false);
            Functions.SetVisible(applyKeyButton, false);
            Functions.SetVisible(connectingBlock, true); // connect to server via progress bar
            // The box is disabled and the connecting block shown before the request starts.
            // EvaluateString undoes all three changes on every outcome.
            Functions.DelayCall(1000, () => { TryActivateOnline(); });
        }
        /// <summary>
        /// Builds a GET query with the license, a computer id derived from that license, the trial
        /// days left and the assembly version. The reply string, or "cancelled" on any failure, is
        /// handed to EvaluateString.
        /// </summary>
        async private void TryActivateOnline() {
            var asm = System.Reflection.Assembly.GetExecutingAssembly();
            var ver = asm.GetName().Version;
            string version = $"{ver.Major}.{ver.Minor}{ver.Build}";
            string licenseCode = licenseKeyTextBox.Text.Trim();
            string urlString = $"{Data.activateLicenseUrl}?program_code=tp2&id_code={License.ComputerId(licenseCode)}&license={licenseCode}&days_left={License.DaysLeft}&version={version}";
            Console.WriteLine(Data.activateLicenseUrl);
            string dataString = "cancelled";
            using (var webClient = new WebClient()) {
                var downloadTask = webClient.DownloadStringTaskAsync(new Uri(urlString));
                var cancellationTokenSource = new CancellationTokenSource();
                cancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(10));
                // After 10 seconds the registration calls CancelAsync. The awaited task then
                // throws, and the catch reports "cancelled". Disposing the registration on exit
                // stops a later cancel from firing.
                using (cancellationTokenSource.Token.Register(() => webClient.CancelAsync())) {
                    try {
                        // wait for connection Error or Cancelled
                        dataString = await downloadTask;
                        Console.WriteLine("received reply");
                        EvaluateString(dataString);
                    }
                    catch {
                        EvaluateString("cancelled");
                    }
                } // on exit Task is cancelled
            }
        }
        /// <summary>
        /// Restores the controls before any check, so each early return leaves the form usable
        /// again.
        /// </summary>
        private void EvaluateString(string dataString) {
            Functions.SetEnabled(licenseKeyTextBox, true);
            Functions.SetVisible(applyKeyButton, true);
            Functions.SetVisible(connectingBlock, false);
            if (dataString == "cancelled") {
                MessageBox.Show("无法联系激活服务器,\n请稍后重试或检查您的网络连接", "错误", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // A null reply skips the "fail" check, because reply?.result yields null, which is not
            // equal to "fail".
            ServerReply reply = (ServerReply)InOut.DeserializeFromString<ServerReply>(dataString);
            if (reply?.result == "fail") {
                MessageBox.Show("许可证密钥无效", "错误", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            int times = reply.times; // number of used activations
            string key = reply.key; // may be empty!
            // The count of used activations is compared with the server maximum. For example,
            // times 3 and max 3 is rejected, while times 2 and max 3 activates.
            if (times >= reply.max) {
                MessageBox.Show(
                    "该程序已被激活 " + reply.max.ToString() + " 次数 (最大),\n" +
                    "如果您认为这不是真的, 请购买新许可证或联系作者.",
                "激活次数已满!", 
                MessageBoxButton.OK, 
                MessageBoxImage.Hand
                );
                return;
            }
            _ = MessageBox.Show("许可证代码已接受 - 激活成功", "感谢", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            // Stores the code before SetActivatedState refills the box from it. Settings are saved
            // afterwards, so the file holds the new license and activation codes.
            Data.licenseCode = licenseKeyTextBox.Text.Trim();
            Data.activationCode = key;
            SetActivatedState(true);
            InOut.SaveSettingsToXml();
        }
        private bool KeyStructureIsValid(TextBox tb) {
            // The label depends on which box is being checked, so each message names the right
            // key.
            string keyType = tb == activationKeyTextBox ? "激活密钥" : "许可证密钥";
            // Whitespace, Data.emptyCode or the emptyKey placeholder all count as no input. Real
            // input only has to match Data.emptyCode's length after trimming; its characters are
            // not checked.
            if (!(string.IsNullOrWhiteSpace(tb.Text) || tb.Text == Data.emptyCode || tb.Text == emptyKey)) {
                if (tb.Text.Trim().Length != Data.emptyCode.Length) {
                    _ = MessageBox.Show("此 " + keyType + " 没有正确的长度, 模式是:\n" + Data.emptyCode, "无法继续", MessageBoxButton.OK, MessageBoxImage.Hand);
                    tb.Focus();
                    tb.SelectAll();
                    return false;
                }
                return true;
            }
            else {
                _ = MessageBox.Show("请输入或粘贴您的 " + keyType + " 在文本字段", "无法继续", MessageBoxButton.OK, MessageBoxImage.Hand);
                tb.Focus();
                tb.SelectAll();
                return false;
            }
        }
        /// <summary>
        /// After the user confirms, the license is dropped locally whatever the server does.
        /// Network errors and the 5-second timeout are swallowed, and only the message shown
        /// depends on the reply.
        /// </summary>
        async private void RemoveLicense(object sender, RoutedEventArgs e) {
            if (MessageBox.Show("从这台计算机删除许可证?", "请确认", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK) {
                string urlString = 
                    Data.activateLicenseUrl + 
                    "?program_code=tp2" +
                    "&remove_activation=1" +
                    "&id_code=" + License.ComputerId() +
                    "&license=" + Data.licenseCode
                ;
                string dataString = null;
                using (var webClient = new WebClient()) {
                    var downloadTask = webClient.DownloadStringTaskAsync(new Uri(urlString));
                    var cancellationTokenSource = new CancellationTokenSource();
                    cancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(5));
                    var watch = new Stopwatch();
                    watch.Start();
                    using (cancellationTokenSource.Token.Register(() => webClient.CancelAsync())) {
                        try {
                            dataString = await downloadTask; // wait for connection Error / Cancelled
                            watch.Stop();
                        }
                        catch { }
                    } // on exit Task is cancelled
                }
                // Cleared after the URL has captured the code and before SetActivatedState(false).
                // This makes the box show Data.emptyCode instead of the removed key.
                Data.licenseCode = string.Empty;
                SetActivatedState(false);
                InOut.SaveSettingsToXml();
                // DateTime.MinValue marks "no usable reply". It stays at that value when the
                // download failed or when reply.result does not parse as a date.
                var dateTime = DateTime.MinValue;
                ServerReply reply;
                if (dataString  != null) {
                    reply = (ServerReply)InOut.DeserializeFromString<ServerReply>(dataString);
                    // On success the server's result field holds the date of the earlier
                    // activation, which is shown to the user.
                    _ = DateTime.TryParse(reply.result, out dateTime);
                }
                if (dateTime == DateTime.MinValue) {
                    _ = MessageBox.Show("无法与激活服务器联系, 但是您的许可证已在此计算机上成功停用", "许可证已停用", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                } else {
                    _ = MessageBox.Show(
                        "您的许可证已成功从此计算机上删除" + Environment.NewLine +
                        "以前激活: " + dateTime.ToShortDateString(),
                        "许可证已停用", MessageBoxButton.OK, MessageBoxImage.Asterisk
                    );
                }
            }
        }
        #endregion

        #region licence key texbox
        private void LicenseKeyTextBox_TextChanged(object sender, TextChangedEventArgs e) {
            SetTextBoxColor(licenseKeyTextBox);
            // The apply button shows only while the box holds something other than the placeholder
            // and the program is not activated.
            Functions.SetVisible(applyKeyButton, licenseKeyTextBox.Text != Data.emptyCode && !License.IsActivated);
        }
        private void SetTextBoxColor(TextBox tb) {
            // Placeholder text turns Silver; other text is White on the read-only activated box
            // and Black otherwise.
            tb.Foreground = tb.Text == Data.emptyCode || tb.Text == emptyKey ? Brushes.Silver : tb.IsReadOnly ? Brushes.White : Brushes.Black;
        }
        private void LicenseKeyTextBox_GotFocus(object sender, RoutedEventArgs e) {
            // Clears the placeholder on focus so typed text is not appended to it.
            if (licenseKeyTextBox.Text == Data.emptyCode) licenseKeyTextBox.Text = string.Empty;
        }
        /// <summary>
        /// Writes a text block with the license key, this computer's id and the contact address, so
        /// the user can request an offline activation key. Data.licenseCode is set, but settings
        /// are not saved here.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e) {
            if (!KeyStructureIsValid(licenseKeyTextBox)) { return; }
            var asm = System.Reflection.Assembly.GetExecutingAssembly();
            var ver = asm.GetName().Version;
            // For example, version 2.3.4 gives "2.3.4" in the file header.
            string version = $"{ver.Major}.{ver.Minor}.{ver.Build}";
            // A separator of 60 asterisks is reused between the sections.
            string line = string.Concat(Enumerable.Repeat("*", 60));
            Data.licenseCode = licenseKeyTextBox.Text.Trim();
            string appendix = line;
            appendix += Environment.NewLine + "******************* Teleprompter " + version + " *********************";
            appendix += Environment.NewLine + line;
            appendix += Environment.NewLine + "***************** 许可证密钥 ******************************";
            appendix += Environment.NewLine + licenseKeyTextBox.Text;
            appendix += Environment.NewLine + line;
            appendix += Environment.NewLine + "***************** 计算机-ID ******************************";
            appendix += Environment.NewLine + License.ComputerId();
            appendix += Environment.NewLine + line;
            appendix += Environment.NewLine + "发送给作者以获取离线激活密钥:";
            appendix += Environment.NewLine + Data.contactUrl;
            appendix += Environment.NewLine + line;
            SaveFileDialog dialog = new SaveFileDialog() {
                Filter = "Text Files (.txt)|*.txt|All Files|*.*",
                FileName = "Tele Prompter License Info.txt"
            };
            if (dialog.ShowDialog() == true) {
                File.WriteAllText(dialog.FileName, appendix);
            }
            //open saved file automatically
            FileInfo fi = new FileInfo(dialog.FileName);
            // The prompt appears only if a file exists at the dialog's path.
            if (fi.Exists && MessageBox.Show(
                "文件已创建 - 立即打开文件?",
                "打开文件", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK) {
                _ = Process.Start(fi.FullName);
            }
        }

        private void ActivationKeyTextBox_TextChanged(object sender, TextChangedEventArgs e) {
            SetTextBoxColor(activationKeyTextBox);
        }
        private void ActivationKeyTextBox_GotFocus(object sender, RoutedEventArgs e) {
            if (activationKeyTextBox.Text == emptyKey) {
                activationKeyTextBox.Text = string.Empty;
            }
        }
        private void ApplyOfflineActivation_Click(object sender, RoutedEventArgs e) {
            // Both boxes must pass the length check before any state changes.
            if (!KeyStructureIsValid(licenseKeyTextBox)) { return; }
            if (!KeyStructureIsValid(activationKeyTextBox)) { return; }
            licenseKeyTextBox.Text = licenseKeyTextBox.Text.Replace("O", "0"); // never an O in license code
            // Data.licenseCode is updated before License.CalculatedActivationKey is read. On a
            // mismatch it keeps the newly entered code, unsaved.
            Data.licenseCode = licenseKeyTextBox.Text.Trim();
            // The keys must match exactly, case-sensitively, after trimming the entered key.
            if (License.CalculatedActivationKey == activationKeyTextBox.Text.Trim()) {
                Data.activationCode = activationKeyTextBox.Text.Trim();
                SetActivatedState(true);
                _ = MessageBox.Show("激活密钥已接受 - 激活成功", "感谢", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                InOut.SaveSettingsToXml();
            } else {
                MessageBox.Show("激活密钥对此计算机无效", "错误", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e) {
            // The link target is passed straight to Process.Start.
            _ = Process.Start(e.Uri.ToString());
        }
        private void BuyButton_Click(object sender, RoutedEventArgs e) {
            _ = Process.Start(Data.buyUrl);
        }
        #endregion licence key texbox
    }
}
