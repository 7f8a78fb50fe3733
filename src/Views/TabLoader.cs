using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Services;

namespace Logiciel_Assistant_LOL.Views
{
    /// <summary>
    /// Chargement d'un onglet : premier chargement à l'affichage de l'onglet, phases
    /// Loading / Loaded / Error rendues par l'onglet, annulation au rechargement, délai maximal.
    /// Le corps tourne sur le thread UI (il touche les contrôles après ses await).
    /// </summary>
    public sealed class TabLoader
    {
        /// <summary>Délai maximal d'un chargement quand l'onglet n'en donne pas.</summary>
        public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(30);

        // Sans clearBeforeLoad, « chargement » n'apparaît que si le corps dure plus que ça (pas de clignotement).
        private static readonly TimeSpan LoadingDelay = TimeSpan.FromMilliseconds(250);
        private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(2);

        private readonly Func<CancellationToken, Task> _load;
        private readonly Action<TabLoadPhase, Exception?> _render;
        private readonly bool _clearBeforeLoad;
        private readonly TimeSpan _timeout;
        private readonly bool _refreshBehindContent;
        private readonly bool _showLogsOnUnavailable;
        private readonly bool _retryable;
        private CancellationTokenSource? _cts;
        private TabLoadPhase? _lastPhase;
        private Task? _running;

        public TabLoader(FrameworkElement owner, Func<CancellationToken, Task> load,
            Action<TabLoadPhase, Exception?> render, bool clearBeforeLoad = false, TimeSpan? timeout = null,
            bool refreshBehindContent = false, bool showLogsOnUnavailable = false, bool retryable = false)
        {
            _load = load;
            _render = render;
            _clearBeforeLoad = clearBeforeLoad;
            _timeout = timeout ?? DefaultTimeout;
            _refreshBehindContent = refreshBehindContent;
            _showLogsOnUnavailable = showLogsOnUnavailable;
            _retryable = retryable;
            owner.Loaded += (_, _) => { if (!IsLoaded && _cts == null) { Reload(); } };
        }

        /// <summary>Vrai après un chargement réussi.</summary>
        public bool IsLoaded { get; private set; }

        /// <summary>Annule le chargement en cours et relance le chargement de l'onglet.</summary>
        public void Reload() => RunAdHoc(_load);

        /// <summary>Fait passer un autre corps par le même circuit (phases, annulation, délai).</summary>
        public async void RunAdHoc(Func<CancellationToken, Task> work)
        {
            _cts?.Cancel();
            var cts = new CancellationTokenSource();
            _cts = cts;
            bool showLoading = !(_refreshBehindContent && IsLoaded);
            // Après une erreur, « chargement » remplace tout de suite le message et le bouton Réessayer.
            if (showLoading && (_clearBeforeLoad || _lastPhase == TabLoadPhase.Error)) { Render(TabLoadPhase.Loading, null); }
            else if (showLoading) { _ = ShowLoadingLaterAsync(cts); }
            try
            {
                try
                {
                    await RunWithTimeoutAsync(work, cts);
                }
                catch (Exception) when (_retryable && !cts.IsCancellationRequested)
                {
                    await Task.Delay(RetryDelay, cts.Token);
                    await RunWithTimeoutAsync(work, cts);
                }
                if (cts.IsCancellationRequested) { return; }
                IsLoaded = true;
                Render(TabLoadPhase.Loaded, null);
            }
            catch (Exception ex)
            {
                if (cts.IsCancellationRequested && ex is not TimeoutException) { return; }
                var log = App.LogError("TabLoader", ex);
                if (_showLogsOnUnavailable && log != null) { ex.Data["log"] = log; }
                Render(TabLoadPhase.Error, ex);
            }
            finally
            {
                if (_cts == cts) { _cts = null; }
            }
        }

        private async Task RunWithTimeoutAsync(Func<CancellationToken, Task> work, CancellationTokenSource cts)
        {
            var body = work(cts.Token);
            _running = body;
            if (await Task.WhenAny(body, Task.Delay(_timeout, cts.Token)) != body)
            {
                if (cts.IsCancellationRequested) { throw new OperationCanceledException(cts.Token); }
                cts.Cancel();
                throw new TimeoutException(string.Format(Loc.I.T.Common.LoadTimeout, (int)_timeout.TotalSeconds));
            }
            await body;
        }

        private async Task ShowLoadingLaterAsync(CancellationTokenSource cts)
        {
            try { await Task.Delay(LoadingDelay, cts.Token); }
            catch (OperationCanceledException) { return; }
            if (_cts == cts && _running is { IsCompleted: false }) { Render(TabLoadPhase.Loading, null); }
        }

        private void Render(TabLoadPhase phase, Exception? ex)
        {
            _lastPhase = phase;
            _render(phase, ex);
        }
    }

    /// <summary>Rendu standard des phases d'un onglet, et vue d'erreur avec « Réessayer ».</summary>
    public static class TabLoaderUi
    {
        public static void RenderStandard(TabLoadPhase phase, Exception? ex, TextBlock loadingText, Button retry,
            FrameworkElement content, string loadingMessage)
        {
            switch (phase)
            {
                case TabLoadPhase.Loading:
                    loadingText.Text = loadingMessage;
                    loadingText.Visibility = Visibility.Visible;
                    retry.Visibility = Visibility.Collapsed;
                    content.Visibility = Visibility.Collapsed;
                    break;
                case TabLoadPhase.Error:
                    loadingText.Text = ErrorText(ex);
                    loadingText.Visibility = Visibility.Visible;
                    retry.Content = Loc.I.T.Common.Retry;
                    retry.Visibility = Visibility.Visible;
                    content.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        public static UIElement BuildErrorView(Exception? ex, Action retry)
        {
            var panel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 40, 0, 0) };
            panel.Children.Add(new TextBlock
            {
                Text = ErrorText(ex),
                Foreground = Brushes.Gray,
                FontSize = 13,
                TextWrapping = TextWrapping.Wrap,
                TextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 12),
            });
            var button = new Button { Content = Loc.I.T.Common.Retry, HorizontalAlignment = HorizontalAlignment.Center, Padding = new Thickness(14, 6, 14, 6) };
            button.Click += (_, _) => retry();
            panel.Children.Add(button);
            return panel;
        }

        private static string ErrorText(Exception? ex)
        {
            var t = Loc.I.T.Common;
            var text = ex is TimeoutException ? ex.Message + "\n" + t.LoadTooLong : t.LoadError;
            return ex?.Data["log"] is string log ? text + "\n" + log : text;
        }
    }
}
