/*
 * Drives the install flow behind the window. Init picks a default drive and fills the shared
 * InstallModel, the To-methods switch which page is visible, and QuickInstall or CustomInstall
 * check a target folder and call Install. Install runs the work on a background task that removes
 * files the bundle will replace, extracts the embedded zip, writes shortcuts and then marshals
 * ToInstalled to the UI thread. A second task polls installOk every second and closes the window
 * if the flag is not set within the timeout.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ICSharpCode.SharpZipLib.Zip;
using IWshRuntimeLibrary;

namespace Installer
{
    [Export]
    public class InstallService
    {
        [Import]
        private AppConfig appConfig { get; set; }
        [Import]
        private InstallModel installModel { get; set; }

        /// <summary>
        /// Static flag shared by the two tasks: ToInstalled sets it to 1 and the watchdog polls it;
        /// nothing sets it back to 0.
        /// </summary>
        private static int installOk = 0;

        /// <summary>
        /// Drive letter and watchdog seconds; Init switches both to D and 60 when a D drive exists.
        /// </summary>
        private string defDisk = "C";
        private int timeout = 30;

        public void Init()
        {
            if (Directory.Exists("D:\\\\"))
            {
                defDisk = "D";
                timeout = 60;
            }
            installModel.Title = string.Format("callaren_学生端 V{0} 安装向导", appConfig.Version);
            ToQuickInstall();
            installModel.InstallPath = defDisk + ":\\Program Files\\SolreNoStudent";
            // With a D drive, the custom path becomes a folder under D:\Program Files\ and
            // DiskInfo reports free space on drive D.
            SetCustomInstallPath(defDisk + ":\\Program Files");
            installModel.NeedDesktopIcon = true;
        }

        public void ToggleInstallType()
        {
            if (installModel.InstallType == InstallType.Quick)
            {
                ToCustomInstall();
            }
            else
            {
                ToQuickInstall();
            }
        }

        public void QuickInstall()
        {
            ToInstalling();
            Install(installModel.InstallPath);
        }

        public void CustomInstall()
        {
            try
            {
                // GetDirectoryName is called only to see whether it throws on a malformed path; on
                // any exception the path reverts to the default and the custom page stays shown.
                Path.GetDirectoryName(installModel.InstallCustomPath);
            }
            catch (Exception)
            {
                installModel.InstallCustomPath = defDisk + ":\\Program Files\\SolreNoStudent";
                return;
            }
            try
            {
                // If a file already has that name, no directory is created and the code goes on to
                // install there.
                if (!File.Exists(installModel.InstallCustomPath))
                {
                    Directory.CreateDirectory(installModel.InstallCustomPath);
                }
            }
            catch (Exception)
            {
                installModel.InstallCustomPath = defDisk + ":\\Program Files\\SolreNoStudent";
                return;
            }

            ToInstalling();
            // An exception caught here returns to the custom page with the default path; the work
            // inside the started task runs later and does not pass through this catch.
            try
            {
                Install(installModel.InstallCustomPath);
            }
            catch (Exception)
            {
                installModel.InstallCustomPath = defDisk + ":\\Program Files\\SolreNoStudent";
                ToCustomInstall();
            }
        }

        /// <summary>
        /// Starts two tasks. One deletes the bundle's files from the top of path, extracts the
        /// bundle, writes shortcuts, then dispatches ToInstalled. The other is the timeout watchdog.
        /// </summary>
        private void Install(string path)
        {
            // Points at the shortcut that the last CreateShortcut call writes into the install
            // folder; StartMain launches it.
            installModel.MainExePath = Path.Combine(path, "考1考学生端.lnk");
            Task installTask = new Task(() =>
            {
                // Only files directly in path that the bundle also holds are deleted. The user's
                // own files, subfolders and their contents stay in place.
                if(Directory.Exists(path))
                {
                    using (var bundle = new ZipFile(new MemoryStream(Properties.Resources.main_zip)))
                    {
                        foreach (string filename in Directory.GetFiles(path))
                        {
                            // FindEntry with ignoreCase true returns the entry index or -1 and
                            // compares the bare file name, so a top-level file matches only a
                            // top-level zip entry of the same name.
                            if (bundle.FindEntry(Path.GetFileName(filename), true) >= 0)
                            {
                                File.Delete(filename);
                            }
                        }
                    }
                }
                UnZip(path);

                string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                if (installModel.NeedDesktopIcon)
                {
                    CreateShortcut(path, desktopPath);
                }
                
                // The program's Start Menu folder gets both a launch shortcut and an uninstaller
                // shortcut.
                string uninstallMenuPath = CreateFolderInAllPrograms();
                CreateShortcut(path, uninstallMenuPath);

                string uninstallName ="卸载考1考学生端";
                string uninstallDesc = "考1考学生端";
                string uninstallExe = Path.Combine(path, "SolreNoStudentUnInstaller.exe");
                string iconLocation = Path.Combine(path, "logo.ico");
                string uninstallPath = Path.Combine(uninstallMenuPath, string.Format("{0}.lnk", uninstallName));
                WshShell shell = new WshShell(); 
                IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(uninstallPath);
                shortcut.TargetPath = uninstallExe;
                shortcut.WorkingDirectory = path;
                // WindowStyle 1 opens the target in a normal window.
                shortcut.WindowStyle = 1;
                shortcut.Description = uninstallDesc;
                shortcut.IconLocation = iconLocation;
                shortcut.Save();

                CreateShortcut(path, path);

                // Invoke runs ToInstalled on the UI thread and waits for it, so the finished page
                // appears and installOk becomes 1 in one step.
                Application.Current.Dispatcher.Invoke(new Action(ToInstalled));
            });
            installTask.Start();

            Task watchdogTask = new Task(() =>
            {
                int i = 0;
                // i counts elapsed seconds; with the default timeout of 30 the check fails at i =
                // 31, about 31 seconds after start, or at 61 when a D drive exists.
                while(true)
                {
                    System.Threading.Thread.Sleep(1000);
                    if (installOk == 1)
                    {
                        return;
                    }
                    i++;
                    if (i > timeout)
                    {
                        // MessageBox.Show blocks this task until the message is dismissed; only
                        // then is the window closed on the UI thread.
                        MessageBox.Show("未能成功安装，请您使用管理员方式执行安装程序或者将安装路径设定在非C盘!", "提示");
                        Application.Current.Dispatcher.Invoke(new Action(CloseWindows));
                        break;
                    }
                }
            });
            watchdogTask.Start();
        }

        private string CreateFolderInAllPrograms()
        {
            string programMenuPath = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
            string folderName = "考1考学生端";
            string folderPath = Path.Combine(programMenuPath, folderName);
            Directory.CreateDirectory(folderPath);
            return folderPath;
        }

        internal static void UnZip(string path)
        {
            // GetTempFileName creates an empty file, which OpenOrCreate opens and fills with the
            // embedded zip bytes; FastZip then extracts from that file with an empty name filter,
            // and the file is deleted afterwards.
            string zipPath = Path.GetTempFileName();
            using (var zipFile = new FileStream(zipPath, System.IO.FileMode.OpenOrCreate))
            {
                zipFile.Write(Properties.Resources.main_zip, 0, Properties.Resources.main_zip.Length);
            }
            FastZip fastzip = new FastZip();
            fastzip.ExtractZip(zipPath, path, "");
            File.Delete(zipPath);
        }

        /// <summary>
        /// Writes one launch shortcut with a fixed name into shortcutDir, pointing at the main
        /// executable and icon in exeDir; Install calls it for the desktop, the Start Menu folder
        /// and the install folder.
        /// </summary>
        private static void CreateShortcut(string exeDir, string shortcutDir)
        {
            string shortcutName = "考1考学生端";
            string shortcutDesc = "名师1v1、小班互动、大班讲授";
            string shortcutExe = Path.Combine(exeDir, "SolreNoStudent.exe");
            string iconLocation = Path.Combine(exeDir, "logo.ico");
            string shortcutPath = Path.Combine(shortcutDir, string.Format("{0}.lnk", shortcutName));
            WshShell shell = new WshShell();
            IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutPath);
            shortcut.TargetPath = shortcutExe;
            shortcut.WorkingDirectory = exeDir;
            shortcut.WindowStyle = 1;
            shortcut.Description = shortcutDesc;
            shortcut.IconLocation = iconLocation;
            shortcut.Save();
        }

        internal void StartMain()
        {
            // Process.Start opens the .lnk through the shell, and then the installer window
            // closes.
            Process.Start(installModel.MainExePath);
            Application.Current.MainWindow.Close();
        }

        /// <summary>
        /// ToQuickInstall, ToCustomInstall and ToInstalling each set all five visibilities and the
        /// custom height, so nothing from the prior page stays shown; ToInstalled sets three and
        /// relies on ToInstalling having hidden the rest.
        /// </summary>
        private void ToQuickInstall()
        {
            installModel.InstallType = InstallType.Quick;
            installModel.InstallTypeIcon = "\uF096";
            installModel.InstallVisibility = Visibility.Visible;
            installModel.QuickInstallVisibility = Visibility.Visible;
            installModel.CustomInstallVisibility = Visibility.Hidden;
            installModel.InstallingVisibility = Visibility.Hidden;
            installModel.InstalledVisibility = Visibility.Hidden;
            installModel.CustomInstallHeight = 0;
        }

        private void ToCustomInstall()
        {
            installModel.InstallType = InstallType.Custom;
            installModel.InstallTypeIcon = "\uF046";
            installModel.InstallVisibility = Visibility.Visible;
            installModel.QuickInstallVisibility = Visibility.Hidden;
            installModel.CustomInstallVisibility = Visibility.Visible;
            installModel.InstallingVisibility = Visibility.Hidden;
            installModel.InstalledVisibility = Visibility.Hidden;
            installModel.CustomInstallHeight = 140;
        }

        private void ToInstalling()
        {
            installModel.InstallingVisibility = Visibility.Visible;
            installModel.InstallVisibility = Visibility.Hidden;
            installModel.QuickInstallVisibility = Visibility.Hidden;
            installModel.CustomInstallVisibility = Visibility.Hidden;
            installModel.InstalledVisibility = Visibility.Hidden;
            installModel.CustomInstallHeight = 0;
        }

        private void ToInstalled()
        {
             installOk = 1;
             installModel.InstallVisibility = Visibility.Hidden;
             installModel.InstallingVisibility = Visibility.Hidden;
             installModel.InstalledVisibility = Visibility.Visible;
        }

        private void CloseWindows()
        {
            Application.Current.MainWindow.Close();
        }

        public void SetCustomInstallPath(string path)
        {
            // A trailing backslash is added only if missing, so "E:\Tools" becomes "E:\Tools\"
            // while "E:\" stays as it is before the folder name is appended; the first character
            // is then taken as the drive letter.
            if (!path.EndsWith("\\"))
            {
                path += "\\";
            }
            installModel.InstallCustomPath = path + "SolreNoStudent";
            // A path that does not start with a drive letter, such as a UNC path, matches no drive
            // and reports 0 free.
            long diskFreeSpace = GetHardDiskFreeSpace(path.Substring(0, 1));
            SetDiskInfo(appConfig.InstallSize, diskFreeSpace);
        }

        private void SetDiskInfo(string programSize, double freeSize)
        {
            installModel.DiskInfo = string.Format("所需磁盘空间：{0}M（可用空间：{1}G）", programSize, freeSize);
        }

        public static long GetHardDiskFreeSpace(string hardDiskName)
        {
            long freeSpace = 0;
            hardDiskName += @":\";

            // Drive names take the form "E:\", matching the suffix added above; the comparison is
            // case-sensitive, so a lowercase letter finds no drive.
            foreach (var drive in DriveInfo.GetDrives())
            {
                if (drive.Name == hardDiskName)
                {
                    // Integer division truncates to whole gigabytes: 5,905,580,032 bytes gives 5,
                    // and anything under 1 GB gives 0.
                    freeSpace = drive.TotalFreeSpace / (1024 * 1024 * 1024);
                }
            }

            return freeSpace;
        }
    }
}
