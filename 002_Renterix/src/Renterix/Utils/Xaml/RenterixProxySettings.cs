using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Renterix.Utils.Xaml
{
    /// <summary>
    /// Edits the proxy that a program's web requests go through. OK saves the settings, Cancel
    /// puts back the values the window opened with.
    /// </summary>
    public class RenterixProxySettings : Window
    {
        private readonly RenterixSettingsBase _settings;
        private readonly PasswordBox _password;
        private readonly bool _enabled;
        private readonly string _host;
        private readonly int _port;
        private readonly string _username;

        public RenterixProxySettings(string appName, RenterixSettingsBase settings)
        {
            _settings = settings;
            _enabled = settings.ProxyEnabled;
            _host = settings.ProxyHost;
            _port = settings.ProxyPort;
            _username = settings.ProxyUsername;

            Title = appName + " - Proxy Settings";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            DataContext = settings;

            Grid grid = new Grid { Margin = new Thickness(8) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(200) });
            for (int i = 0; i < 6; i++)
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            CheckBox enabled = new CheckBox { Content = "Use a proxy server", Margin = new Thickness(2) };
            enabled.SetBinding(CheckBox.IsCheckedProperty, "ProxyEnabled");
            Add(grid, enabled, 0, 1);
            Add(grid, new Label { Content = "Address:" }, 1, 0);
            Add(grid, BoundTextBox("ProxyHost"), 1, 1);
            Add(grid, new Label { Content = "Port:" }, 2, 0);
            Add(grid, BoundTextBox("ProxyPort"), 2, 1);
            Add(grid, new Label { Content = "User name:" }, 3, 0);
            Add(grid, BoundTextBox("ProxyUsername"), 3, 1);
            Add(grid, new Label { Content = "Password:" }, 4, 0);
            _password = new PasswordBox { Margin = new Thickness(2), Password = settings.ProxyPassword ?? string.Empty };
            Add(grid, _password, 4, 1);

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            Button ok = new Button { Content = "OK", MinWidth = 75, Margin = new Thickness(2), IsDefault = true };
            ok.Click += new RoutedEventHandler(this.ok_Click);
            Button cancel = new Button { Content = "Cancel", MinWidth = 75, Margin = new Thickness(2), IsCancel = true };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            Add(grid, buttons, 5, 1);
            Content = grid;

            Closed += new EventHandler(this.RenterixProxySettings_Closed);
        }

        private void ok_Click(object sender, RoutedEventArgs e)
        {
            _settings.ProxyPassword = _password.Password;
            _settings.Save();
            DialogResult = true;
        }

        private void RenterixProxySettings_Closed(object sender, EventArgs e)
        {
            if (DialogResult != true)
            {
                _settings.ProxyEnabled = _enabled;
                _settings.ProxyHost = _host;
                _settings.ProxyPort = _port;
                _settings.ProxyUsername = _username;
            }
        }

        private static TextBox BoundTextBox(string path)
        {
            TextBox box = new TextBox { Margin = new Thickness(2) };
            box.SetBinding(TextBox.TextProperty, new Binding(path) { ValidatesOnExceptions = true });
            return box;
        }

        private static void Add(Grid grid, UIElement element, int row, int column)
        {
            Grid.SetRow(element, row);
            Grid.SetColumn(element, column);
            grid.Children.Add(element);
        }
    }
}
