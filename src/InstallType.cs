namespace Installer
{
    /// <summary>
    /// Which install panel the window shows: the one-click quick install or the custom path.
    /// </summary>
    public enum InstallType
    {
        Quick,
        Custom
    }
}
