/*
 * Holds the installer window's state as bindable properties: the chosen install type, paths, disk
 * text, the desktop-icon choice and one Visibility per page section. InstallService writes them
 * and the window binds to them. Because the class is a MEF export under the default shared policy,
 * both receive the same instance. Most setters raise PropertyChanged with the property's own name,
 * even when the value does not change.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;

namespace Installer
{
    [Export]
    public class InstallModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Title, MainExePath and InstallPath raise no change notification, so a binding sees only
        /// the value present when it first reads them; Init sets Title before the window assigns
        /// DataContext.
        /// </summary>
        public string Title { get; set; }
        public string MainExePath { get; set; }

        /// <summary>
        /// Quick or Custom; ToggleInstallType in InstallService flips between them.
        /// </summary>
        private InstallType _installType;
        public InstallType InstallType
        {
            get { return _installType; }
            set
            {
                _installType = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("InstallType"));
            }
        }
        /// <summary>
        /// Holds one of two escape-code strings that InstallService sets together with the install
        /// type.
        /// </summary>
        private string _installTypeIcon;
        public string InstallTypeIcon
        {
            get { return _installTypeIcon; }
            set
            {
                _installTypeIcon = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("InstallTypeIcon"));
            }
        }
        public string InstallPath { get; set; }

        /// <summary>
        /// Path typed or picked for a custom install; CustomInstall resets it to the default under
        /// Program Files when it cannot be used.
        /// </summary>
        private string _installCustomPath;
        public string InstallCustomPath
        {
            get { return _installCustomPath; }
            set
            {
                _installCustomPath = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("InstallCustomPath"));
            }
        }

        /// <summary>
        /// Set to 140 while the custom page is shown and to 0 otherwise.
        /// </summary>
        private double _customInstallHeight;
        public double CustomInstallHeight
        {
            get { return _customInstallHeight; }
            set
            {
                _customInstallHeight = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("CustomInstallHeight"));
            }
        }
        /// <summary>
        /// The five Visibility values act together as a page selector: the To-methods in
        /// InstallService set them as a group so that the quick, custom, installing or finished
        /// content shows.
        /// </summary>
        private Visibility _quickInstallVisibility;
        public Visibility QuickInstallVisibility 
        {
            get { return _quickInstallVisibility; }
            set
            {
                _quickInstallVisibility = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("QuickInstallVisibility"));
            }
        }
        private Visibility _customInstallVisibility;
        public Visibility CustomInstallVisibility
        {
            get { return _customInstallVisibility; }
            set
            {
                _customInstallVisibility = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("CustomInstallVisibility"));
            }
        }
        private Visibility _installVisibility;
        public Visibility InstallVisibility
        {
            get { return _installVisibility; }
            set
            {
                _installVisibility = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("InstallVisibility"));
            }
        }
        private Visibility _installingVisibility;
        public Visibility InstallingVisibility
        {
            get { return _installingVisibility; }
            set
            {
                _installingVisibility = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("InstallingVisibility"));
            }
        }
        private Visibility _installedVisibility;
        public Visibility InstalledVisibility
        {
            get { return _installedVisibility; }
            set
            {
                _installedVisibility = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("InstalledVisibility"));
            }
        }
        /// <summary>
        /// Text showing the required MB and free GB, built by SetDiskInfo.
        /// </summary>
        private string _diskInfo;
        public string DiskInfo {
            get { return _diskInfo; }
            set
            {
                _diskInfo = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("DiskInfo"));
            }
        }

        /// <summary>
        /// Read by the install task after it has started, so the checkbox value at that moment
        /// decides whether a desktop shortcut is written.
        /// </summary>
        private bool _needDesktopIcon;
        public bool NeedDesktopIcon
        {
            get { return _needDesktopIcon; }
            set
            {
                _needDesktopIcon = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("NeedDesktopIcon"));
            }
        }

        /// <summary>
        /// Listened to by WPF bindings once the model becomes the window's DataContext.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
