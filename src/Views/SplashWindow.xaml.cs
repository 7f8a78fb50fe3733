/*
 * Splash window that shows the app version, an optional channel notice, and a status line with a
 * progress bar that Report can update from any thread.
 */
using System;
using System.Windows;

namespace Logiciel_Assistant_LOL.Views;

public partial class SplashWindow : Window
{
    public SplashWindow()
    {
        InitializeComponent();
    }

    public void SetVersion(string version) =>
        VersionText.Text = string.IsNullOrWhiteSpace(version) ? "" : "v" + version;

    public void SetChannelNotice(string? notice)
    {
        if (string.IsNullOrWhiteSpace(notice))
        {
            ChannelNotice.Visibility = Visibility.Collapsed;
            return;
        }
        ChannelNotice.Text = notice;
        ChannelNotice.Visibility = Visibility.Visible;
    }

    public void Report(string message, double? percent = null)
    {
        if (!Dispatcher.CheckAccess())
        {
            // Invoke is synchronous, so a background caller waits until the UI has been updated.
            Dispatcher.Invoke(() => Report(message, percent));
            return;
        }

        StatusText.Text = message;

        // Without a percentage the bar switches to indeterminate; a later call with a value
        // switches it back.
        if (percent is null)
        {
            Progress.IsIndeterminate = true;
        }
        else
        {
            Progress.IsIndeterminate = false;
            Progress.Value = percent.Value;
        }
    }
}
