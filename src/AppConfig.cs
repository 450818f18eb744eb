/*
 * Parses an embedded XML resource once, in the constructor, and exposes its Version and
 * InstallSize settings as strings.
 */
using System.ComponentModel.Composition;
using System.Xml;

namespace Installer
{
    [Export]
    public class AppConfig
    {
        public string Version { get; set; }
        public string InstallSize { get; set; }

        public AppConfig()
        {
            var appConfigXml = new XmlDocument();
            appConfigXml.LoadXml(Properties.Resources.main_config);
            // Each lookup expects an add element with that key; if one is missing,
            // SelectSingleNode returns null and the constructor throws.
            Version = appConfigXml.SelectSingleNode("/configuration/appSettings/add[@key='Version']").Attributes["value"].Value;
            InstallSize = appConfigXml.SelectSingleNode("/configuration/appSettings/add[@key='InstallSize']").Attributes["value"].Value;
        }
    }
}
