/*
 * Forwards the window's button clicks to the shared InstallService and handles window dragging and
 * focus. The constructor composes the MEF imports first and then calls Init, so the model holds
 * its starting values before it becomes the DataContext that the XAML binds to.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace Installer
{
    /// <summary>
    /// Interaction logic for InstallWindow.xaml
    /// </summary>
    public partial class InstallWindow : Window
    {
        [Import]
        private InstallModel installModel { get; set; }
        [Import]
        private InstallService installService { get; set; }

        public InstallWindow()
        {
            InitializeComponent();
            MEFContainer.Inject(this);
            installService.Init();
            DataContext = installModel;
        }

        private void btnInstallType_Click(object sender, RoutedEventArgs e)
        {
            installService.ToggleInstallType();
        }

        /// <summary>
        /// Dragging is skipped while a text or password box has focus, so selecting text inside it
        /// does not move the window.
        /// </summary>
        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            var element = Keyboard.FocusedElement as UIElement;
            if (element is TextBox || element is PasswordBox)
            {
                return;
            }

            // DragMove must be called while the left button is down, which the check above
            // ensures.
            Application.Current.MainWindow.DragMove();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            WindowState = System.Windows.WindowState.Minimized;
        }

        private void btnSelectPath_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling leaves the custom path and disk info as they were.
            using (var openFolderDialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                openFolderDialog.RootFolder = System.Environment.SpecialFolder.MyComputer;
                var result = openFolderDialog.ShowDialog();
                if (result != System.Windows.Forms.DialogResult.OK) return;

                var path = openFolderDialog.SelectedPath;
                installService.SetCustomInstallPath(path);
            }
        }

        private void btnInstallQuick_Click(object sender, RoutedEventArgs e)
        {
            installService.QuickInstall();
        }

        private void btnInstallCustom_Click(object sender, RoutedEventArgs e)
        {
            installService.CustomInstall();
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            installService.StartMain();
        }

        /// <summary>
        /// Moving focus back to the window lets Window_MouseMove drag again after a text box has
        /// held focus.
        /// </summary>
        private void btnInstallType_MouseLeave(object sender, MouseEventArgs e)
        {
            window.Focus();
        }

        private void StackPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            window.Focus();
        }

        private void btnSelectPath_MouseLeave(object sender, MouseEventArgs e)
        {
            window.Focus();
        }
    }
}
