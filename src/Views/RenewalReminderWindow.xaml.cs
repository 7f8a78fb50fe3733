/*
 * Shows a renewal reminder whose title is the "tomorrow" wording when phase is "j1" and the
 * "today" wording for any other value. Renew opens the renewal page and closes the window. Later
 * only closes it.
 */
using System.Diagnostics;
using System.Windows;
using Logiciel_Assistant_LOL.I18n;

namespace Logiciel_Assistant_LOL.Views
{
    public partial class RenewalReminderWindow : Window
    {
        private const string RenewUrl = "https://renewal.example/?tab=tarifs";

        public RenewalReminderWindow(string phase)
        {
            InitializeComponent();
            TitleText.Text = phase == "j1"
                ? Loc.I.T.Nav.Renewal.TitleTomorrow
                : Loc.I.T.Nav.Renewal.TitleToday;
        }

        private void Renew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // UseShellExecute lets the shell open the URL in the default browser. Launch
                // errors are swallowed, so the window still closes.
                Process.Start(new ProcessStartInfo(RenewUrl) { UseShellExecute = true });
            }
            catch { }
            Close();
        }

        private void Later_Click(object sender, RoutedEventArgs e) => Close();
    }
}
