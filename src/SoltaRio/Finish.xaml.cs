/*
 * Shows the wizard's closing page. The configuration-taking constructor swaps FinishMsg for
 * RenewMsg when enrollmentType is "Recover". The link opens its URI through the shell, and the
 * button ends the application.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace SoltaRio
{
    /// <summary>
    /// Interaction logic for Finish.xaml
    /// </summary>
    public partial class Finish : Page
    {
        private ScepConfig _scepConfig;
        public Finish()
        {
            InitializeComponent();
        }

        public Finish(ScepConfig scepConfig)
        {
            InitializeComponent();
            _scepConfig = scepConfig;
            if (_scepConfig.enrollmentType.Equals("Recover"))
            {
                FinishMsg.Visibility = Visibility.Hidden;
                RenewMsg.Visibility = Visibility.Visible;
            }

        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Passes the absolute URI to Process.Start and marks the event handled, so the frame
            // does not try to navigate to the URI itself.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
