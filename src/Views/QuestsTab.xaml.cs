/*
 * Shows the daily quests: a TabLoader runs LoadCoreAsync, which fetches the quests-enabled flag
 * and the player's quest status in parallel, then fills a header (streak and daily cap bar) and
 * one card per quest. The flag is kept in _questsEnabled; each card's button reads it when built
 * and again when clicked. A claim calls the service, then on success or a cap response asks the
 * loader to reload, which rebuilds the header and every card from fresh data.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Services;

namespace Logiciel_Assistant_LOL.Views
{
    public partial class QuestsTab : UserControl
    {
        /// <summary>
        /// Runs LoadCoreAsync with a cancellation token and passes each phase and any exception to
        /// the render callback, which toggles the loading text, the retry button and the scroll
        /// area.
        /// </summary>
        private readonly TabLoader _loader;
        /// <summary>
        /// Written on each load from the server flag; it gates both the button's initial state and
        /// the check inside its click handler.
        /// </summary>
        private bool _questsEnabled;

        public QuestsTab()
        {
            InitializeComponent();

            _loader = new TabLoader(
                this,
                LoadCoreAsync,
                (phase, ex) => TabLoaderUi.RenderStandard(
                    phase, ex, LoadingText, RetryBtn, MainScroll,
                    Loc.I.T.Light.Quests.Loading),
                clearBeforeLoad: true);
        }

        /// <summary>
        /// Retry starts the same load again through the loader.
        /// </summary>
        private void RetryBtn_Click(object sender, RoutedEventArgs e) => _loader.Reload();

        // Charge le statut des quêtes + réglage serveur en parallèle.
        private async System.Threading.Tasks.Task LoadCoreAsync(System.Threading.CancellationToken ct)
        {
            var svc = ForgeService.Instance;
            // Without a service instance only a message is shown, and the header and list keep
            // whatever they had.
            if (svc == null) { ShowMessage(Loc.I.T.Light.Shop.Unavailable); return; }

            // Deux requêtes indépendantes → en parallèle, annulables.
            var flagTask   = svc.GetQuestsEnabledAsync();
            var statusTask = svc.GetQuestStatusAsync();
            // WaitAsync(ct) cancels only this wait and not the two requests themselves; once
            // WhenAll has completed, reading .Result does not block.
            await Task.WhenAll(flagTask, statusTask).WaitAsync(ct);
            _questsEnabled = flagTask.Result;
            var status = statusTask.Result;
            // A null status is treated as signed out, and the banner, header and list are left
            // untouched.
            if (status == null) { ShowMessage(Loc.I.T.Light.Quests.SignedOut); return; }

            // When quests are disabled the banner appears, but the list is still built, with claim
            // buttons disabled.
            DisabledBanner.Visibility = _questsEnabled ? Visibility.Collapsed : Visibility.Visible;
            BuildHeader(status);
            BuildQuestList(status);

            LoadingText.Visibility = Visibility.Collapsed;
            MainScroll.Visibility = Visibility.Visible;
        }

        private void ShowMessage(string text)
        {
            LoadingText.Text = text;
            LoadingText.Visibility = Visibility.Visible;
            MainScroll.Visibility = Visibility.Collapsed;
        }

        // ── En-tête : série + barre plafond perso ─────────────────────

        private void BuildHeader(ForgeService.QuestStatus status)
        {
            // A null streak counts as zero. Zero has its own text, 1 uses the singular template
            // and any higher value the plural.
            int streak = status.Streak ?? 0;
            StreakTxt.Text = streak == 0
                ? Loc.I.T.Light.Quests.StreakZero
                : string.Format(streak > 1 ? Loc.I.T.Light.Quests.StreakOther : Loc.I.T.Light.Quests.StreakOne, streak);

            // A non-positive cap falls back to 12. With earned 9 and cap 12, pct is 75, so the
            // columns become 75* and 25*. With earned 15, pct is clamped to 100, the rest is 0 and
            // the fill turns green.
            int cap = status.Cap > 0 ? status.Cap : 12;
            int earned = status.EarnedToday;
            CapTxt.Text = string.Format(Loc.I.T.Light.Quests.CapProgress, earned, cap);
            double pct = cap > 0 ? Math.Min(100.0, earned / (double)cap * 100.0) : 0.0;
            CapFillCol.Width = new GridLength(pct, GridUnitType.Star);
            CapRestCol.Width = new GridLength(100.0 - pct, GridUnitType.Star);
            CapFill.Background = earned >= cap
                ? (Brush)FindResource("GreenBrush")
                : (Brush)FindResource("AccentGoldBright");
        }

        // ── Liste des quêtes ──────────────────────────────────────────

        private void BuildQuestList(ForgeService.QuestStatus status)
        {
            // Clearing first keeps a reload from stacking duplicate cards; an empty quest list
            // shows a single centered message instead.
            QuestList.Children.Clear();
            if (status.Quests.Count == 0)
            {
                QuestList.Children.Add(new TextBlock
                {
                    Text = Loc.I.T.Light.Quests.Empty,
                    Foreground = (Brush)FindResource("TextMutedBrush"),
                    FontFamily = new FontFamily("Segoe UI"),
                    FontSize = 14,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    Margin = new Thickness(0, 30, 0, 0)
                });
                return;
            }
            foreach (var q in status.Quests)
                QuestList.Children.Add(BuildQuestCard(q));
        }

        /// <summary>
        /// A quest completed today gets a green border, lower opacity and a disabled button
        /// labelled as claimed.
        /// </summary>
        private Border BuildQuestCard(ForgeService.Quest q)
        {
            bool done = q.CompletedToday;
            var card = new Border
            {
                Background = new SolidColorBrush(done
                    ? Color.FromRgb(0x10, 0x22, 0x1B)
                    : Color.FromRgb(0x0F, 0x05, 0x28)),
                BorderBrush = done ? (Brush)FindResource("GreenBrush") : (Brush)FindResource("BorderColor"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(16, 12, 16, 12),
                Margin = new Thickness(0, 0, 0, 8),
                Opacity = done ? 0.85 : 1.0
            };

            var grid = new Grid();
            // The text takes the remaining width, and the button column sizes to its content.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Texte (gauche)
            var textPanel = new StackPanel { VerticalAlignment = System.Windows.VerticalAlignment.Center };
            Grid.SetColumn(textPanel, 0);

            textPanel.Children.Add(new TextBlock
            {
                Text = q.Name,
                Foreground = (Brush)FindResource("TextBrush"),
                FontFamily = new FontFamily("Segoe UI"),
                FontSize = 14,
                FontWeight = FontWeights.SemiBold,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 3)
            });

            var rewardTxt = new TextBlock { FontFamily = new FontFamily("Segoe UI"), FontSize = 12 };
            rewardTxt.Inlines.Add(new Run(Loc.I.T.Light.Quests.RewardLabel)
                { Foreground = (Brush)FindResource("TextMutedBrush") });
            rewardTxt.Inlines.Add(new Run(string.Format(Loc.I.T.Light.Quests.RewardValue, q.Reward))
                { Foreground = (Brush)FindResource("AccentGoldBright"), FontWeight = FontWeights.SemiBold });
            textPanel.Children.Add(rewardTxt);

            // Progrès (si non atteinte)
            if (q.Progress != null && !done)
            {
                textPanel.Children.Add(new TextBlock
                {
                    Text = $"{q.Progress.Current} / {q.Progress.Target}",
                    Foreground = (Brush)FindResource("TextDimBrush"),
                    FontFamily = new FontFamily("Segoe UI"),
                    FontSize = 11,
                    Margin = new Thickness(0, 6, 0, 0)
                });
            }

            // Hidden per card; only this card's click handler fills and shows it.
            var errorTxt = new TextBlock
            {
                Foreground = (Brush)FindResource("RedBrush"),
                FontFamily = new FontFamily("Segoe UI"),
                FontSize = 11,
                Margin = new Thickness(0, 4, 0, 0),
                TextWrapping = TextWrapping.Wrap,
                Visibility = Visibility.Collapsed
            };
            textPanel.Children.Add(errorTxt);
            grid.Children.Add(textPanel);

            // Bouton (droite)
            var btn = new Button
            {
                Content = done ? Loc.I.T.Light.Quests.Claimed : Loc.I.T.Light.Quests.Claim,
                Style = (Style)FindResource(done ? "GreenBtn" : "PrimaryBtn"),
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                MinWidth = 110,
                IsEnabled = !done && _questsEnabled
            };
            Grid.SetColumn(btn, 1);

            btn.Click += async (_, _) =>
            {
                // done was captured when the card was built, while _questsEnabled is read at click
                // time and may have changed after a later load.
                if (!_questsEnabled || done) return;

                // Shows an ellipsis and blocks repeat clicks while the claim runs, and hides the
                // previous error and Riot banner.
                btn.IsEnabled = false;
                btn.Content = "…";
                errorTxt.Visibility = Visibility.Collapsed;
                RiotBanner.Visibility = Visibility.Collapsed;

                var result = await ForgeService.Instance.ClaimQuestAsync(q.Slug);

                if (result.Success)
                {
                    // Réclamées + 💎 crédités ⇒ rafraîchit solde + liste.
                    _ = ForgeService.Instance.RefreshBalanceAsync();
                    _loader.Reload();
                    return;
                }

                // A missing Riot link shows the shared banner, and a cap response reloads the tab
                // so the cap bar is up to date.
                if (result.NoRiotLink)
                    RiotBanner.Visibility = Visibility.Visible;
                if (result.Capped)
                    _loader.Reload();

                // Falls back to a generic message when the service gives none, then restores the
                // label and re-enables the button per the current flag.
                errorTxt.Text = result.Error ?? Loc.I.T.Light.Shop.GenericError;
                errorTxt.Visibility = Visibility.Visible;
                btn.Content = Loc.I.T.Light.Quests.Claim;
                btn.IsEnabled = _questsEnabled;
            };
            grid.Children.Add(btn);

            card.Child = grid;
            return card;
        }
    }
}
