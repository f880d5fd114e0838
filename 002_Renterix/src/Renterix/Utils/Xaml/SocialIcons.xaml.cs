/*
 * A user control whose four button click handlers each pass a fixed web address to
 * DefaultBrowser.OpenUrl; the handlers keep no state and do not depend on each other.
 */
using System.Windows;
using System.Windows.Controls;

namespace Renterix.Utils.Xaml
{
    /// <summary>
    /// Interaction logic for SocialIcons.xaml
    /// </summary>
    public partial class SocialIcons : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SocialIcons"/> class.
        /// </summary>
        public SocialIcons()
        {
            // Builds the elements declared in the control's XAML markup, so it must run before the
            // buttons exist.
            InitializeComponent();
        }

        /// <summary>
        /// Sender and event arguments are ignored here and in the handlers below.
        /// </summary>
        private void buttonRss_Click(object sender, RoutedEventArgs e)
        {
            DefaultBrowser.OpenUrl("http://vendor.example/blog/");
        }

        private void buttonFavorite_Click(object sender, RoutedEventArgs e)
        {
            DefaultBrowser.OpenUrl("http://vendor.example/");
        }

        private void buttonFacebook_Click(object sender, RoutedEventArgs e)
        {
            DefaultBrowser.OpenUrl("http://www.facebook.com/example.vendor");
        }

        /// <summary>
        /// Like the others, this handler reacts to each click with no guard, so repeated clicks
        /// call OpenUrl again.
        /// </summary>
        private void buttonTwitter_Click(object sender, RoutedEventArgs e)
        {
            DefaultBrowser.OpenUrl("http://twitter.com/ExampleVendor");
        }
    }
}
