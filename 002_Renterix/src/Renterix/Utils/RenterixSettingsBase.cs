using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace Renterix.Utils
{
    /// <summary>
    /// Base of a program's settings: kept as XML in the program's folder under the user's
    /// application data, with the instance id, the log switch and the proxy for web requests.
    /// A derived class adds its own elements through LoadFromXmlElement and SaveToXmlWriter.
    /// </summary>
    public abstract class RenterixSettingsBase : INotifyPropertyChanged, IDataErrorInfo
    {
        private const string SettingsFileName = "Settings.xml";
        private const string ElementRoot = "Settings";
        private const string ElementInstanceId = "InstanceId";
        private const string ElementLogEnabled = "LogEnabled";
        private const string ElementProxyEnabled = "ProxyEnabled";
        private const string ElementProxyHost = "ProxyHost";
        private const string ElementProxyPort = "ProxyPort";
        private const string ElementProxyUsername = "ProxyUsername";
        private const string ElementProxyPassword = "ProxyPassword";

        private readonly object _logLock = new object();
        private string _instanceId;
        private bool _logEnabled;
        private bool _proxyEnabled;
        private string _proxyHost;
        private int _proxyPort;
        private string _proxyUsername;
        private string _proxyPassword;
        private IWebProxy _systemProxy;

        protected RenterixSettingsBase(string appName)
        {
            if (string.IsNullOrEmpty(appName))
                throw new ArgumentException("Parameter may not be null or empty", "appName");

            AppName = appName;
            SettingsLock = new object();
            Version version = GetType().Assembly.GetName().Version;
            VersionMajor = version.Major;
            VersionMinor = version.Minor;
            _systemProxy = WebRequest.DefaultWebProxy;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised after the settings were written to disk.
        /// </summary>
        public event EventHandler SettingsSaved;

        /// <summary>
        /// Held while a setting is read or written.
        /// </summary>
        public object SettingsLock { get; private set; }

        public string AppName { get; private set; }

        public int VersionMajor { get; private set; }

        public int VersionMinor { get; private set; }

        public string VersionText
        {
            get { return string.Format(CultureInfo.InvariantCulture, "{0}.{1:00}", VersionMajor, VersionMinor); }
        }

        public string UserAgent
        {
            get { return AppName.Replace(" ", string.Empty) + "/" + VersionText; }
        }

        /// <summary>
        /// Identifies this installation; made on the first load and kept in the settings file.
        /// </summary>
        public string InstanceId
        {
            get { lock (SettingsLock) { return _instanceId; } }
        }

        public string SettingsFolder
        {
            get
            {
                string folder = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Renterix"), AppName);
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        public string LogPath
        {
            get { return Path.Combine(SettingsFolder, AppName + ".log"); }
        }

        /// <summary>
        /// LogMessage and LogException write to LogPath only while this is set.
        /// </summary>
        public bool LogEnabled
        {
            get { lock (SettingsLock) { return _logEnabled; } }
            set { SetField(ref _logEnabled, value, ElementLogEnabled); }
        }

        /// <summary>
        /// When set, web requests go through ProxyHost:ProxyPort; otherwise the system's proxy.
        /// </summary>
        public bool ProxyEnabled
        {
            get { lock (SettingsLock) { return _proxyEnabled; } }
            set { SetField(ref _proxyEnabled, value, ElementProxyEnabled); }
        }

        public string ProxyHost
        {
            get { lock (SettingsLock) { return _proxyHost; } }
            set { SetField(ref _proxyHost, value, ElementProxyHost); }
        }

        public int ProxyPort
        {
            get { lock (SettingsLock) { return _proxyPort; } }
            set { SetField(ref _proxyPort, value, ElementProxyPort); }
        }

        public string ProxyUsername
        {
            get { lock (SettingsLock) { return _proxyUsername; } }
            set { SetField(ref _proxyUsername, value, ElementProxyUsername); }
        }

        public string ProxyPassword
        {
            get { lock (SettingsLock) { return _proxyPassword; } }
            set { SetField(ref _proxyPassword, value, ElementProxyPassword); }
        }

        public string Error
        {
            get { return null; }
        }

        public string this[string columnName]
        {
            get { return ValidateProperty(columnName); }
        }

        /// <summary>
        /// Reads the settings file; a missing or unreadable file leaves the defaults.
        /// </summary>
        public void Load()
        {
            ResetSettings();
            string path = Path.Combine(SettingsFolder, SettingsFileName);
            if (File.Exists(path))
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(path);
                    foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                    {
                        // An element with elements inside hands on its inner XML, any other its text.
                        if (node.NodeType == XmlNodeType.Element)
                        {
                            LoadFromXmlElement(node.Name, node.SelectSingleNode("*") != null ? node.InnerXml : node.InnerText);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogException(LogSeverity.Warning, "Failed to load settings", ex);
                }
            }

            lock (SettingsLock)
            {
                if (string.IsNullOrEmpty(_instanceId))
                    _instanceId = Guid.NewGuid().ToString();
            }
            ApplyProxy();
        }

        public void Save()
        {
            string path = Path.Combine(SettingsFolder, SettingsFileName);
            XmlWriterSettings writerSettings = new XmlWriterSettings();
            writerSettings.Indent = true;
            writerSettings.Encoding = new UTF8Encoding(false);
            using (XmlWriter writer = XmlWriter.Create(path, writerSettings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement(ElementRoot);
                lock (SettingsLock)
                {
                    SaveToXmlWriter(writer);
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }

            ApplyProxy();
            if (SettingsSaved != null)
                SettingsSaved(this, EventArgs.Empty);
        }

        public void LogMessage(LogSeverity severity, string text)
        {
            if (!LogEnabled)
                return;

            try
            {
                lock (_logLock)
                {
                    File.AppendAllText(LogPath, string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss} {1}: {2}\r\n", DateTime.Now, severity, text));
                }
            }
            catch (IOException)
            {
                // logging never stops the program
            }
        }

        public void LogException(LogSeverity severity, string text, Exception exception)
        {
            LogMessage(severity, string.Format(CultureInfo.InvariantCulture, "{0}: {1}", text, exception));
        }

        public virtual void ResetSettings()
        {
            lock (SettingsLock)
            {
                _logEnabled = false;
                _proxyEnabled = false;
                _proxyHost = null;
                _proxyPort = 8080;
                _proxyUsername = null;
                _proxyPassword = null;
            }
        }

        /// <summary>
        /// Null when the property is valid, else the error to show.
        /// </summary>
        protected virtual string ValidateProperty(string propertyName)
        {
            return null;
        }

        protected virtual void LoadFromXmlElement(string name, string value)
        {
            lock (SettingsLock)
            {
                switch (name)
                {
                    case ElementInstanceId:
                        _instanceId = value;
                        break;
                    case ElementLogEnabled:
                        bool.TryParse(value, out _logEnabled);
                        break;
                    case ElementProxyEnabled:
                        bool.TryParse(value, out _proxyEnabled);
                        break;
                    case ElementProxyHost:
                        _proxyHost = value;
                        break;
                    case ElementProxyPort:
                        int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out _proxyPort);
                        break;
                    case ElementProxyUsername:
                        _proxyUsername = value;
                        break;
                    case ElementProxyPassword:
                        try
                        {
                            _proxyPassword = RenterixCrypto.DecryptString(value, AppName);
                        }
                        catch (Exception)
                        {
                            _proxyPassword = null;
                        }
                        break;
                }
            }
        }

        protected virtual void SaveToXmlWriter(XmlWriter writer)
        {
            writer.WriteElementString(ElementInstanceId, _instanceId);
            writer.WriteElementString(ElementLogEnabled, _logEnabled.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(ElementProxyEnabled, _proxyEnabled.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(ElementProxyHost, _proxyHost ?? string.Empty);
            writer.WriteElementString(ElementProxyPort, _proxyPort.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(ElementProxyUsername, _proxyUsername ?? string.Empty);
            if (!string.IsNullOrEmpty(_proxyPassword))
                writer.WriteElementString(ElementProxyPassword, RenterixCrypto.EncryptString(_proxyPassword, AppName));
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private void SetField<T>(ref T field, T value, string propertyName)
        {
            lock (SettingsLock)
            {
                if (Equals(field, value))
                    return;
                field = value;
            }
            NotifyPropertyChanged(propertyName);
        }

        private void ApplyProxy()
        {
            if (ProxyEnabled && !string.IsNullOrEmpty(ProxyHost))
            {
                WebProxy proxy = new WebProxy(ProxyHost, ProxyPort);
                if (!string.IsNullOrEmpty(ProxyUsername))
                    proxy.Credentials = new NetworkCredential(ProxyUsername, ProxyPassword);
                WebRequest.DefaultWebProxy = proxy;
            }
            else
            {
                WebRequest.DefaultWebProxy = _systemProxy;
            }
        }
    }
}
