namespace CalneRia
{
    using System;

    /// <summary>
    /// A new tray icon, and whether the forecast has warnings
    /// </summary>
    internal sealed class IconAvailableEventArgs : EventArgs
    {
        public IconAvailableEventArgs(System.Drawing.Icon icon, bool warnings)
        {
            this.Icon = icon;
            this.Warnings = warnings;
        }

        public System.Drawing.Icon Icon { get; private set; }

        public bool Warnings { get; private set; }
    }

    /// <summary>
    /// A newer version is out, to be had at UpdateUrl
    /// </summary>
    internal sealed class UpdateAvailableEventArgs : EventArgs
    {
        public UpdateAvailableEventArgs(string updateUrl)
        {
            this.UpdateUrl = updateUrl;
        }

        public string UpdateUrl { get; private set; }
    }
}
