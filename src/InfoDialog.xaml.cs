using System.Reflection;
using System.Windows;

namespace TelePrompter
{
    /// <summary>
    /// The program's name, version and licence state; hosts the LicenseControl.
    /// </summary>
    public partial class InfoDialog : Window
    {
        /// <summary>
        /// Set to the most recently constructed dialog, before InitializeComponent runs.
        /// </summary>
        public static InfoDialog Current;

        public InfoDialog(bool activate = false)
        {
            Current = this;
            InitializeComponent();

            AssemblyName name = Assembly.GetExecutingAssembly().GetName();
            programNameTextBlock.Text = name.Name;
            versionTextBlock.Text = "版本 " + name.Version.ToString(3);

            if (activate)
            {
                tabControl.SelectedItem = licenseTabItem;
            }

            licenseControl.SetActivatedState(License.IsActivated);
        }

        public bool InternetAvailable
        {
            get
            {
                return PinvokeMethods.ConnectionAvailable();
            }
        }
    }
}
