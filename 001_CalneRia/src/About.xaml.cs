namespace CalneRia
{
    using System.Windows;
    using System.Windows.Navigation;
    using Renterix.Utils;

    /// <summary>
    /// The About window: program name and version, the NWS credit and the Renterix links
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            this.InitializeComponent();
            this.textBlockName.Text = UserSettings.Settings.AppName;
            this.textBlockVersion.Text = "Version " + UserSettings.Settings.VersionText;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            DefaultBrowser.OpenUrl(e.Uri.AbsoluteUri);
            e.Handled = true;
        }
    }
}
