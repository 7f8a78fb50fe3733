/*
 * Looks up a player by Riot ID, fetches their latest match and renders it in code: a result
 * header, the local player's stat card, insight cards, one table per team and an objective
 * timeline. A match is loaded along two paths: Analyze_Click (button, Enter key or a chosen
 * suggestion), and CheckAfterGameAsync, which polls when a game session ends or when the tab loads
 * after an unhandled session. Both paths share _cachedPuuid and _lastMatchId, so the poller
 * reloads only when the newest match id differs from the one already recorded. Status text is kept
 * as a resolver delegate and the last match is cached, so RelocalizeUi can redraw every string in
 * the new language without a network call. The entered Riot ID is saved to a text file under the
 * user's application data folder and restored at construction, and successful searches feed an
 * autocomplete popup.
 */
using Logiciel_Assistant_LOL.I18n;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Logiciel_Assistant_LOL.Views
{
    public partial class PostGameTab : UserControl, ILocalizable
    {
        /// <summary>
        /// Single-line file holding the last Riot ID submitted through Analyze_Click. The
        /// constructor reads it through LoadRiotId, and SaveRiotId overwrites it after creating the
        /// folder.
        /// </summary>
        private static readonly string _riotIdPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Logiciel-Assistant-LOL", "riotid.txt");

        /// <summary>
        /// Kept after each successful load so RelocalizeUi can rebuild the cards from the same data
        /// instead of querying again.
        /// </summary>
        private Services.RiotService.PostGameMatch? _lastMatch;
        /// <summary>
        /// Id of the match shown or being loaded. Both load paths set it before calling
        /// LoadMatchAsync, so the poller treats that id as already seen even if the load then
        /// fails.
        /// </summary>
        private string? _lastMatchId;
        /// <summary>
        /// Player id resolved from the Riot ID. Analyze_Click always re-resolves and overwrites it,
        /// while CheckAfterGameAsync resolves only when it is still null (through ??=) and
        /// otherwise reuses it.
        /// </summary>
        private string? _cachedPuuid;

        // Catch-up du post-game : la partie finit souvent AVANT l'ouverture de l'onglet
        private int _handledSessionId;
        /// <summary>
        /// Token source of the poll currently running. Each new CheckAfterGameAsync call cancels it
        /// and replaces it, and OnUnloaded cancels it.
        /// </summary>
        private CancellationTokenSource? _afterGameCts;

        /// <summary>
        /// Le widget de statut est partagé entre plusieurs actions (sollicitées, automatiques…) :
        /// le syst\u00e8me de statut retient la derni\u00e8re action et la re-localise au changement de langue.
        /// </summary>
        private Func<string>? _statusResolver;

        /// <summary>
        /// Stores the resolver first and then evaluates it, so the text shown now and the text
        /// recomputed on a language change come from the same delegate. Callers pass lambdas that
        /// read Loc.I.T when run rather than a string built beforehand; that is what lets
        /// RelocalizeUi switch the message to the new language.
        /// </summary>
        private void SetStatus(Func<string> resolver)
        {
            _statusResolver = resolver;
            StatusText.Text = resolver();
        }

        /// <summary>
        /// The order matters. The box is compared with the old placeholder before RiotIdPlaceholder
        /// is reassigned, because after reassignment a box showing the old-language placeholder
        /// would no longer match and would be left untouched.
        /// </summary>
        public void RelocalizeUi()
        {
            // Le placeholder Riot ID : on ne le change que s'il est affich\u00e9 tel quel
            var shown = RiotIdBox.Text == RiotIdPlaceholder;
            // Refreshes the sentinel that the poller, Analyze flow and autocomplete compare
            // against, so they keep recognising the placeholder after a language change.
            RiotIdPlaceholder = Loc.I.T.Analysis.PostGame.RiotIdPlaceholder;
            if (shown) RiotIdBox.Text = RiotIdPlaceholder;

            // Re-running the stored resolver re-reads Loc.I.T, so the last status message shows in
            // the new language. Before the first SetStatus the resolver is null and the status
            // text keeps whatever it already holds.
            if (_statusResolver != null) StatusText.Text = _statusResolver();
            // Les phrases des cartes viennent du C# : on les reconstruit. On garde les donn\u00e9es
            // de la derni\u00e8re partie.
            if (_lastMatch != null) DisplayMatch(_lastMatch);
        }

        /// <summary>
        /// Initialised from the language active at construction. Besides being displayed, this
        /// value acts as the "nothing entered" marker: the poller stops on it and the suggestion
        /// filter treats it as empty text.
        /// </summary>
        private string RiotIdPlaceholder = Loc.I.T.Analysis.PostGame.RiotIdPlaceholder;

        /// <summary>
        /// The placeholder is set first and the saved ID overrides it only when non-empty.
        /// LoadRiotId returns "" for a missing or unreadable file, so a first run shows the
        /// placeholder.
        /// </summary>
        public PostGameTab()
        {
            InitializeComponent();
            RiotIdBox.Text = RiotIdPlaceholder;
            // Restaurer le Riot ID sauvegarde
            var saved = LoadRiotId();
            // Setting Text here happens without keyboard focus, so RiotIdBox_TextChanged ignores
            // it and no suggestion popup opens at startup.
            if (!string.IsNullOrEmpty(saved)) RiotIdBox.Text = saved;

            // Refresh automatique quand une partie se termine pendant que l'onglet est ouvert
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// Subscribes on every Loaded and unsubscribes on every Unloaded, so showing the tab again
        /// does not stack duplicate SessionEnded handlers. The catch-up then asks
        /// PostGameRefreshPolicy whether the current session needs checking given
        /// _handledSessionId; if so, it polls with no initial wait.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Services.GameWatcher.SessionEnded += OnSessionEnded;
            // Catch-up : la fin de partie s'est souvent d\u00e9roul\u00e9e avant l'arriv\u00e9e sur l'onglet
            if (Services.PostGameRefreshPolicy.ShouldCheckOnLoad(
                    Services.GameWatcher.SessionId, Services.GameWatcher.SessionActive, _handledSessionId))
                _ = CheckAfterGameAsync(Services.GameWatcher.SessionId, waitFirst: false);
        }

        /// <summary>
        /// Cancelling interrupts a pending Task.Delay inside CheckAfterGameAsync. A poll stopped
        /// this way never records its session as handled, so the policy can start a catch-up on the
        /// next OnLoaded.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Services.GameWatcher.SessionEnded -= OnSessionEnded;
            _afterGameCts?.Cancel();
        }

        /// <summary>Fin de partie : polling du dernier match en t\u00e2che de fond.</summary>
        private void OnSessionEnded()
        {
            // waitFirst true selects the RetryDelays schedule rather than CatchUpDelays. The
            // returned task is discarded because CheckAfterGameAsync reports its outcome only
            // through the status text and the displayed match.
            _ = CheckAfterGameAsync(Services.GameWatcher.SessionId, waitFirst: true);
        }

        /// <summary>
        /// Each entry in the delay schedule is one attempt. An attempt waits (skipped for a zero
        /// delay), then quits if another session began, stops if no Riot ID is entered, resolves
        /// the player id once and asks for the latest match id. A thrown lookup error skips to the
        /// next attempt. The first id that differs from _lastMatchId is loaded and ends the loop.
        /// For example, if the first attempt still returns the match already shown, the loop waits
        /// the next delay and asks again.
        /// </summary>
        private async Task CheckAfterGameAsync(int sessionId, bool waitFirst)
        {
            // Only one poll runs at a time: the previous one is cancelled before this one starts.
            // The local cts is kept so this run checks its own token even after a later call has
            // replaced the field.
            _afterGameCts?.Cancel();
            var cts = new CancellationTokenSource();
            _afterGameCts = cts;

            // RetryDelays is used as a value while CatchUpDelays is called. In both cases the loop
            // below only iterates the sequence and does not change it.
            var delays = waitFirst
                ? Services.PostGameRefreshPolicy.RetryDelays
                : Services.PostGameRefreshPolicy.CatchUpDelays();

            try
            {
                foreach (var delay in delays)
                {
                    // Task.Delay throws OperationCanceledException once the token is cancelled.
                    // The outer catch absorbs it, ending the poll without marking the session
                    // handled.
                    if (delay > TimeSpan.Zero) await Task.Delay(delay, cts.Token);
                    // A different session id means a newer session has started or ended since this
                    // poll began. That session has its own poll, so this one returns without
                    // recording anything.
                    if (Services.GameWatcher.SessionId != sessionId) return;
                    // There is nothing to look up when the box is blank or shows the placeholder.
                    // Unlike return, break still records the session as handled, so this session
                    // is not polled again on the next load.
                    if (string.IsNullOrWhiteSpace(RiotIdBox.Text) || RiotIdBox.Text == RiotIdPlaceholder) break;

                    string? gameId;
                    try
                    {
                        // ??= resolves the Riot ID only when no player id is cached yet. A null
                        // result means the player was not found, which retrying would not change,
                        // so the loop stops.
                        _cachedPuuid ??= await Services.RiotService.GetPuuidAsync(RiotIdBox.Text);
                        if (_cachedPuuid == null) break;
                        // Any exception from these two lookups is caught and turned into a move to
                        // the next delay, rather than ending the poll.
                        gameId = await Services.RiotService.GetLastMatchIdAsync(_cachedPuuid);
                    }
                    catch { continue; }   // erreur réseau/API transitoire → on retentera

                    // The lookups above are not given the token, so a cancellation that arrived
                    // while they ran is only noticed here. Returning at this point keeps a
                    // cancelled poll from changing _lastMatchId or the status.
                    if (cts.IsCancellationRequested) return;

                    // A null id means no match was found, and an equal id means the latest match
                    // is already recorded. Both cases fall through to the next delay.
                    if (gameId != null && gameId != _lastMatchId)
                    {
                        // Recorded before the load starts, so a later attempt or a later poll does
                        // not pick the same match again.
                        _lastMatchId = gameId;
                        SetStatus(() => Loc.I.T.Analysis.PostGame.NewGameDetected);
                        // LoadMatchAsync catches its own failures, so the break below runs whether
                        // the load succeeded or not.
                        await LoadMatchAsync(gameId, _cachedPuuid!);
                        break;
                    }
                }
                // Reached after the schedule runs out or after any break, but never after a return
                // or a cancellation.
                _handledSessionId = sessionId;
            }
            catch (OperationCanceledException)
            {
                // session interrompue par une nouvelle fin de partie / fermeture de l'onglet
            }
        }

        /// <summary>
        /// Runs from the button and is also called directly by the Enter key handler and by
        /// ApplySuggestion. The ID is saved before any lookup, but it goes into the search history
        /// only after both lookups succeed. Any exception from the lookups becomes the Error
        /// status: the lambda captures ex, so a language change swaps the template while keeping
        /// the exception message.
        /// </summary>
        private async void Analyze_Click(object sender, RoutedEventArgs e)
        {
            // Whitespace-only input returns at once without touching the status or the displayed
            // match.
            if (string.IsNullOrWhiteSpace(RiotIdBox.Text)) return;
            SaveRiotId(RiotIdBox.Text);
            SetStatus(() => Loc.I.T.Analysis.PostGame.Loading);
            // Clearing here means an old match is never shown under the new Loading, not-found or
            // error status.
            ContentPanel.Children.Clear();

            try
            {
                // Always re-resolves, so the cache that the poller reuses follows the ID last
                // analysed here.
                _cachedPuuid = await Services.RiotService.GetPuuidAsync(RiotIdBox.Text);
                if (_cachedPuuid == null)
                {
                    SetStatus(() => Loc.I.T.Analysis.PostGame.PlayerNotFound);
                    return;
                }

                var matchId = await Services.RiotService.GetLastMatchIdAsync(_cachedPuuid);
                if (matchId == null)
                {
                    SetStatus(() => Loc.I.T.Analysis.PostGame.NoGameFound);
                    return;
                }

                // The only place the history grows, which means the autocomplete offers only IDs
                // that led to a match.
                Services.SearchHistoryService.Add(RiotIdBox.Text);   // Riot ID recherché avec succès
                // Stored before the load so a poll running at the same time treats this match as
                // already shown.
                _lastMatchId = matchId;
                await LoadMatchAsync(matchId, _cachedPuuid);
            }
            catch (Exception ex)
            {
                SetStatus(() => string.Format(Loc.I.T.Analysis.PostGame.Error, ex.Message));
            }
        }

        /// <summary>
        /// Shared by both load paths. Every UI change goes through Dispatcher.Invoke so it runs on
        /// the UI dispatcher. The match is cached in _lastMatch before display so RelocalizeUi can
        /// redraw it. A null result gives LoadFailed, and any exception gives the Error status, so
        /// callers can continue right after awaiting.
        /// </summary>
        private async Task LoadMatchAsync(string matchId, string puuid)
        {
            try
            {
                Dispatcher.Invoke(() => SetStatus(() => Loc.I.T.Analysis.PostGame.Analyzing));

                var match = await Services.RiotService.GetMatchAsync(matchId, puuid);
                // A null match leaves _lastMatch and the content panel as they were; only the
                // status changes.
                if (match == null) { Dispatcher.Invoke(() => SetStatus(() => Loc.I.T.Analysis.PostGame.LoadFailed)); return; }

                _lastMatch = match;
                // DisplayMatch itself sets the Loaded status, replacing the Analyzing status set
                // above.
                Dispatcher.Invoke(() => DisplayMatch(match));
            }
            catch (Exception ex)
            {
                Dispatcher.Invoke(() => SetStatus(() => string.Format(Loc.I.T.Analysis.PostGame.Error, ex.Message)));
            }
        }

        // ── Autocompl\u00e9tion m\u00e9moris\u00e9e ──────────────────────────────────
        // Dropdown flottant sous la zone de recherche, aliment\u00e9 par les Riot ID
        // recherch\u00e9s avec succ\u00e8s.

        private void RiotIdBox_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
            => OpenSuggestions(Services.SearchHistoryService.Suggest(""));

        /// <summary>
        /// Ignores changes made while the box lacks keyboard focus, such as restoring the saved ID
        /// or swapping placeholders. The popup null check covers the event firing before that field
        /// is set.
        /// </summary>
        private void RiotIdBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (SuggestionsPopup is null || !RiotIdBox.IsKeyboardFocused) return;
            // The placeholder counts as empty text, so the filter receives "" rather than the
            // placeholder string.
            var text = RiotIdBox.Text == RiotIdPlaceholder ? "" : RiotIdBox.Text;
            OpenSuggestions(Services.SearchHistoryService.Suggest(text));
        }

        /// <summary>
        /// Handles keys at the preview stage, before the TextBox processes them. Escape is consumed
        /// only while the popup is open. Enter always closes the popup and runs the analysis. Down,
        /// when the popup has entries, moves focus into the list.
        /// </summary>
        private void RiotIdBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape && SuggestionsPopup.IsOpen)
            {   // Échap ferme la liste sans lancer l'analyse
                SuggestionsPopup.IsOpen = false;
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Enter)
            {
                SuggestionsPopup.IsOpen = false;
                Analyze_Click(RiotIdBox, new RoutedEventArgs());
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Down && SuggestionsPopup.IsOpen
                     && SuggestionsList.Items.Count > 0)
            {   // descendre dans la liste pour choisir au clavier
                // Selecting alone leaves keyboard focus in the TextBox. Focusing the first item's
                // container moves it into the list, so SuggestionsList_PreviewKeyDown receives the
                // following Enter or Escape. If that container does not exist yet, the ?. skips
                // the focus step.
                SuggestionsList.SelectedIndex = 0;
                (SuggestionsList.ItemContainerGenerator.ContainerFromIndex(0) as System.Windows.Controls.ListBoxItem)?.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Maps the clicked element back to its ListBoxItem. A click outside any item gives null,
        /// and nothing happens.
        /// </summary>
        private void SuggestionsList_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var container = ItemsControl.ContainerFromElement(SuggestionsList,
                e.OriginalSource as DependencyObject) as System.Windows.Controls.ListBoxItem;
            if (container?.Content is string riotId) ApplySuggestion(riotId);
        }

        /// <summary>
        /// Enter applies the selected ID only when an item is selected. Escape closes the popup and
        /// returns focus to the search box so typing can continue.
        /// </summary>
        private void SuggestionsList_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter && SuggestionsList.SelectedItem is string riotId)
            {
                ApplySuggestion(riotId);
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Escape)
            {
                SuggestionsPopup.IsOpen = false;
                RiotIdBox.Focus();
                e.Handled = true;
            }
        }

        /// <summary>Alimente la liste de suggestions et n'ouvre le panneau que s'il y a des entrées.</summary>
        private void OpenSuggestions(List<string> items)
        {
            // Replaces the whole list each time. The popup opens only when there are entries, so
            // an empty history or a filter with no match keeps it closed.
            SuggestionsList.ItemsSource = items;
            SuggestionsPopup.IsOpen = items.Count > 0;
        }

        /// <summary>
        /// Closes the popup, puts the chosen ID in the box with the caret at its end, then runs the
        /// same flow as the Analyze button.
        /// </summary>
        private void ApplySuggestion(string riotId)
        {
            SuggestionsPopup.IsOpen = false;
            RiotIdBox.Text = riotId;
            RiotIdBox.CaretIndex = riotId.Length;
            Analyze_Click(RiotIdBox, new RoutedEventArgs());
        }

        // ── Affichage ─────────────────────────────────

        private void DisplayMatch(Services.RiotService.PostGameMatch match)
        {
            // T is read once here for the strings of the static parts. The panel is cleared and
            // fully rebuilt, which is why RelocalizeUi can call this again with the cached match.
            // The sections are added in order: header, local player stats, insights, the team
            // tables and the timeline.
            var T = Loc.I.T.Analysis.PostGame;
            ContentPanel.Children.Clear();
            SetStatus(() => Loc.I.T.Analysis.PostGame.Loaded);

            // GameDuration is in seconds. For 1865, mins is 31 and secs is 5, and the D2 format
            // below prints "31:05".
            var mins = match.GameDuration / 60;
            var secs = match.GameDuration % 60;

            // En-tête résumé
            var headerGrid = new Grid();
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // This colour is used both for the result text and for the header's bottom border.
            var resultColor = match.Win
                ? Color.FromRgb(0x4C, 0xAF, 0x50)
                : Color.FromRgb(0xE5, 0x39, 0x35);

            // Libellé du mode reconnu, retombe sur le libellé générique
            var modeLabel = Loc.I.T.Stats.Queues.Label(match.QueueId) ?? Loc.I.T.Stats.History.QueueFallback;

            // Three equal star-width columns: result with the queue label, the m:ss duration, and
            // the date formatted with the "g" pattern of the current culture.
            AddSummaryItem(headerGrid, 0, match.Win ? T.Victory : T.Defeat, modeLabel, resultColor);
            AddSummaryItem(headerGrid, 1, $"{mins}:{secs:D2}", T.GameDuration, Color.FromRgb(0xB4, 0xB4, 0xC8));
            AddSummaryItem(headerGrid, 2, match.GameDate.ToString("g", Loc.I.Culture), T.Date, Color.FromRgb(0xB4, 0xB4, 0xC8));

            ContentPanel.Children.Add(new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(0x3C, 0x28, 0x28, 0x50)),
                BorderBrush = new SolidColorBrush(resultColor),
                BorderThickness = new Thickness(0, 0, 0, 3),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(16, 12, 16, 12),
                Margin = new Thickness(0, 0, 0, 16),
                Child = headerGrid
            });

            // Stats du joueur local
            if (match.LocalPlayer != null)
            {
                // These two sections and the insights are built only when the match has a local
                // player.
                ContentPanel.Children.Add(MakeSectionTitle(T.YourStats));
                ContentPanel.Children.Add(BuildPlayerStatsCard(match.LocalPlayer, match.GameDuration, true));

                // Insights
                var insights = Services.PostGameAnalysisService.Analyze(match.LocalPlayer, match.GameDuration);
                // The Key Points title is added only when the analysis returns at least one
                // insight, so no empty heading appears.
                if (insights.Count > 0)
                {
                    ContentPanel.Children.Add(MakeSectionTitle(T.KeyPoints));
                    foreach (var insight in insights)
                        ContentPanel.Children.Add(BuildInsightCard(insight));
                }
            }

            // Tableau des 10 joueurs
            ContentPanel.Children.Add(MakeSectionTitle(T.AllPlayers));
            // The local player is passed along only so that their row can be highlighted.
            ContentPanel.Children.Add(BuildAllPlayersTable(match.AllParticipants, match.LocalPlayer));

            // Timeline événements clés
            var keyObjectives = match.KeyEvents
                .Where(e => e.Type == "OBJECTIVE" || e.Type == "BUILDING")
                .ToList();
            // Only OBJECTIVE and BUILDING events are kept. With none, the whole timeline section,
            // title included, is left out.
            if (keyObjectives.Count > 0)
            {
                ContentPanel.Children.Add(MakeSectionTitle(T.KeyObjectives));
                ContentPanel.Children.Add(BuildTimeline(keyObjectives));
            }
        }

        /// <summary>
        /// Stacks a large bold value in the given colour above a small grey label, centred in
        /// column col of the grid.
        /// </summary>
        private void AddSummaryItem(Grid grid, int col, string value, string label, Color color)
        {
            var panel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
            var valText = new TextBlock { Text = value, Foreground = new SolidColorBrush(color), FontSize = 18, FontWeight = FontWeights.Bold, TextAlignment = TextAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
            var labelText = new TextBlock { Text = label, Foreground = new SolidColorBrush(Color.FromRgb(0x8C, 0x8C, 0xA0)), FontSize = 11, TextAlignment = TextAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
            panel.Children.Add(valText);
            panel.Children.Add(labelText);
            Grid.SetColumn(panel, col);
            grid.Children.Add(panel);
        }

        /// <summary>
        /// Four equal columns, from left to right: K/D/A with the ratio to two decimals, CS with CS
        /// per minute to one decimal, vision score, and damage with culture group separators (N0,
        /// so 23456 reads "23,456" in an English culture).
        /// </summary>
        private Border BuildPlayerStatsCard(Services.RiotService.PostGameParticipant player, int duration, bool isLocal)
        {
            var T = Loc.I.T.Analysis.PostGame;
            var statsGrid = new Grid();
            for (int i = 0; i < 4; i++)
                statsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var dimColor = Color.FromRgb(0xB4, 0xB4, 0xC8);

            // KDA
            AddStatCard(statsGrid, 0, $"{player.Kills}/{player.Deaths}/{player.Assists}", string.Format(T.KdaAverage, player.KDA.ToString("F2", Loc.I.Culture)), dimColor);
            // CS
            AddStatCard(statsGrid, 1, $"{player.CS}", string.Format(T.CsPerMin, player.CSPerMin.ToString("F1", Loc.I.Culture)), dimColor);
            // Vision
            AddStatCard(statsGrid, 2, $"{player.VisionScore}", T.VisionScore, dimColor);
            // Dommages
            AddStatCard(statsGrid, 3, string.Format(Loc.I.Culture, "{0:N0}", player.TotalDamage), T.DamageDealt, Color.FromRgb(0xFF, 0x98, 0x00));

            return new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(0x3C, 0x28, 0x28, 0x50)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(0x50, 0x64, 0x64, 0xB4)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(16, 12, 16, 12),
                Margin = new Thickness(0, 0, 0, 12),
                Child = statsGrid
            };
        }

        /// <summary>
        /// Same layout as AddSummaryItem with a larger value. The label wraps so longer
        /// translations fit the quarter-width columns.
        /// </summary>
        private void AddStatCard(Grid grid, int col, string value, string label, Color color)
        {
            var panel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
            panel.Children.Add(new TextBlock { Text = value, Foreground = new SolidColorBrush(color), FontSize = 20, FontWeight = FontWeights.Bold, TextAlignment = TextAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center });
            panel.Children.Add(new TextBlock { Text = label, Foreground = new SolidColorBrush(Color.FromRgb(0x8C, 0x8C, 0xA0)), FontSize = 10, TextAlignment = TextAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center, TextWrapping = TextWrapping.Wrap });
            Grid.SetColumn(panel, col);
            grid.Children.Add(panel);
        }

        /// <summary>
        /// The card's title, fill and border use one tint chosen by IsPositive. The decimal byte
        /// triples in the Border equal the hex text colours, at alpha 40 for the fill and 80 for
        /// the border.
        /// </summary>
        private Border BuildInsightCard(Services.PostGameInsight insight)
        {
            var color = insight.IsPositive
                ? Color.FromRgb(0x4C, 0xAF, 0x50)
                : Color.FromRgb(0xE5, 0x39, 0x35);

            var panel = new StackPanel();
            var icon = insight.IsPositive ? "✅" : "⚠️";
            panel.Children.Add(new TextBlock
            {
                Text = $"{icon} {insight.Title}",
                Foreground = new SolidColorBrush(color),
                FontSize = 13,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 0, 0, 4)
            });
            panel.Children.Add(new TextBlock
            {
                Text = insight.Description,
                Foreground = new SolidColorBrush(Color.FromRgb(0xA0, 0xA0, 0xB4)),
                FontSize = 12,
                TextWrapping = TextWrapping.Wrap
            });

            return new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(40, insight.IsPositive ? (byte)76 : (byte)229, insight.IsPositive ? (byte)175 : (byte)57, insight.IsPositive ? (byte)80 : (byte)53)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(80, insight.IsPositive ? (byte)76 : (byte)229, insight.IsPositive ? (byte)175 : (byte)57, insight.IsPositive ? (byte)80 : (byte)53)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(12, 8, 12, 8),
                Margin = new Thickness(0, 0, 0, 6),
                Child = panel
            };
        }

        /// <summary>
        /// Splits participants by TeamId "100" and "200", keeping their incoming order. A
        /// participant with any other TeamId appears in neither table. Each table's title colour is
        /// fixed by position, while its result badge comes from the match data.
        /// </summary>
        private Border BuildAllPlayersTable(List<Services.RiotService.PostGameParticipant> players,
            Services.RiotService.PostGameParticipant? localPlayer)
        {
            var mainPanel = new StackPanel();

            // Séparer par équipe
            var team1 = players.Where(p => p.TeamId == "100").ToList();
            var team2 = players.Where(p => p.TeamId == "200").ToList();

            var T = Loc.I.T.Analysis.PostGame;
            mainPanel.Children.Add(BuildTeamSection(T.Team1, team1, localPlayer, Color.FromRgb(0x4C, 0xAF, 0x50)));
            mainPanel.Children.Add(new Border { Height = 8 });
            mainPanel.Children.Add(BuildTeamSection(T.Team2, team2, localPlayer, Color.FromRgb(0xE5, 0x39, 0x35)));

            return new Border
            {
                Margin = new Thickness(0, 0, 0, 16),
                Child = mainPanel
            };
        }

        /// <summary>
        /// The team result badge uses the first player's Win, so an empty list shows Defeat. The
        /// seven column widths here must stay identical to those in BuildPlayerRow, or the headers
        /// stop lining up with the rows.
        /// </summary>
        private Border BuildTeamSection(string title, List<Services.RiotService.PostGameParticipant> players,
            Services.RiotService.PostGameParticipant? localPlayer, Color teamColor)
        {
            var panel = new StackPanel();

            // Header équipe
            var isWin = players.FirstOrDefault()?.Win ?? false;
            var headerPanel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 8) };
            headerPanel.Children.Add(new TextBlock
            {
                Text = title,
                Foreground = new SolidColorBrush(teamColor),
                FontSize = 13,
                FontWeight = FontWeights.Bold,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 8, 0)
            });
            headerPanel.Children.Add(new Border
            {
                Background = new SolidColorBrush(isWin ? Color.FromArgb(60, 76, 175, 80) : Color.FromArgb(60, 229, 57, 53)),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(6, 2, 6, 2),
                Child = new TextBlock
                {
                    Text = isWin ? Loc.I.T.Analysis.PostGame.Victory : Loc.I.T.Analysis.PostGame.Defeat,
                    Foreground = new SolidColorBrush(isWin ? Color.FromRgb(0x4C, 0xAF, 0x50) : Color.FromRgb(0xE5, 0x39, 0x35)),
                    FontSize = 10,
                    FontWeight = FontWeights.Bold
                }
            });
            panel.Children.Add(headerPanel);

            // En-tête colonnes
            var colHeaderGrid = new Grid { Margin = new Thickness(0, 0, 0, 4) };
            colHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(44) });   // icône
            colHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(110) });  // champion+nom
            colHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });   // KDA
            colHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });   // CS
            colHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });   // Vision
            colHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });   // Dégâts
            colHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }); // Items

            var T = Loc.I.T.Analysis.PostGame;
            // Seven headers for the seven columns. The first is empty because that column holds
            // only the champion icon.
            var headers = new[] { "", T.ColPlayer, T.ColKda, T.ColCs, T.ColVision, T.ColDamage, T.ColItems };
            for (int i = 0; i < headers.Length; i++)
            {
                var hBlock = new TextBlock
                {
                    Text = headers[i],
                    Foreground = new SolidColorBrush(Color.FromRgb(0x7C, 0x83, 0xFD)),
                    FontSize = 10,
                    FontWeight = FontWeights.Bold,
                    TextAlignment = TextAlignment.Center,
                    Padding = new Thickness(4, 2, 4, 4)
                };
                Grid.SetColumn(hBlock, i);
                colHeaderGrid.Children.Add(hBlock);
            }

            var headerBorder = new Border
            {
                BorderBrush = new SolidColorBrush(Color.FromArgb(40, 124, 131, 253)),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Margin = new Thickness(0, 0, 0, 4),
                Child = colHeaderGrid
            };
            panel.Children.Add(headerBorder);

            // Lignes joueurs
            foreach (var p in players)
            {
                // The local player is matched by SummonerName equality rather than by reference.
                bool isLocal = p.SummonerName == localPlayer?.SummonerName;
                panel.Children.Add(BuildPlayerRow(p, isLocal));
            }

            return new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(40, 30, 30, 60)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(60, 100, 100, 180)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(12, 10, 12, 10),
                Margin = new Thickness(0, 0, 0, 8),
                Child = panel
            };
        }

        /// <summary>
        /// Builds one fixed-width row: icon, name with champion, K/D/A with ratio, CS, vision,
        /// damage, and a star-width item column that takes the rest of the width.
        /// </summary>
        private Border BuildPlayerRow(Services.RiotService.PostGameParticipant player, bool isLocal)
        {
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(44) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(110) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // The checks run in order. Zero deaths takes the first colour whatever the ratio, then
            // a ratio of at least 3, then a ratio under 1.5, and anything else is neutral. For
            // example, 4/0/5 takes the first colour, a 2.0 ratio is neutral and 1.2 takes the low
            // colour.
            var kdaColor = player.Deaths == 0
                ? Color.FromRgb(0xFF, 0xD6, 0x00)
                : player.KDA >= 3 ? Color.FromRgb(0x4C, 0xAF, 0x50)
                : player.KDA < 1.5 ? Color.FromRgb(0xE5, 0x39, 0x35)
                : Color.FromRgb(0xC8, 0xC8, 0xC8);

            // Icône + nom
            var iconImg = new System.Windows.Controls.Image { Width = 36, Height = 36, Margin = new Thickness(0, 0, 4, 0) };
            // An invalid or missing icon URL makes the Uri constructor throw. The empty catch
            // leaves the image blank instead of failing the whole row. DecodePixelWidth decodes
            // the bitmap at display size.
            try
            {
                var bmp = new System.Windows.Media.Imaging.BitmapImage();
                bmp.BeginInit(); bmp.UriSource = new Uri(player.IconUrl); bmp.DecodePixelWidth = 36; bmp.EndInit();
                iconImg.Source = bmp;
            }
            catch { }
            Grid.SetColumn(iconImg, 0);
            grid.Children.Add(iconImg);

            var namePanel = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            namePanel.Children.Add(new TextBlock
            {
                Text = player.SummonerName,
                Foreground = isLocal ? new SolidColorBrush(Color.FromRgb(0x7C, 0x83, 0xFD)) : new SolidColorBrush(Color.FromRgb(0xC8, 0xC8, 0xC8)),
                FontSize = 11,
                FontWeight = isLocal ? FontWeights.Bold : FontWeights.Normal,
                TextTrimming = TextTrimming.CharacterEllipsis
            });
            namePanel.Children.Add(new TextBlock
            {
                Text = player.ChampionName,
                Foreground = new SolidColorBrush(Color.FromRgb(0x8C, 0x8C, 0xA0)),
                FontSize = 10,
                TextTrimming = TextTrimming.CharacterEllipsis
            });
            Grid.SetColumn(namePanel, 1);
            grid.Children.Add(namePanel);

            // KDA
            var kdaPanel = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            kdaPanel.Children.Add(new TextBlock
            {
                Text = $"{player.Kills}/{player.Deaths}/{player.Assists}",
                Foreground = new SolidColorBrush(Color.FromRgb(0xC8, 0xC8, 0xC8)),
                FontSize = 14, FontWeight = FontWeights.Bold,
                TextAlignment = TextAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center
            });
            kdaPanel.Children.Add(new TextBlock
            {
                Text = string.Format(Loc.I.T.Analysis.PostGame.KdaSuffix, player.KDA.ToString("F2", Loc.I.Culture)),
                Foreground = new SolidColorBrush(kdaColor),
                FontSize = 10,
                TextAlignment = TextAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center
            });
            Grid.SetColumn(kdaPanel, 2);
            grid.Children.Add(kdaPanel);

            // CS
            var csText = new TextBlock
            {
                Text = $"{player.CS}\n{string.Format(Loc.I.T.Analysis.PostGame.CsPerMinShort, player.CSPerMin.ToString("F1", Loc.I.Culture))}",
                Foreground = new SolidColorBrush(Color.FromRgb(0xC8, 0xC8, 0xC8)),
                FontSize = 13, FontWeight = FontWeights.Bold,
                TextAlignment = TextAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(csText, 3);
            grid.Children.Add(csText);

            // Vision
            var visText = new TextBlock
            {
                Text = $"{player.VisionScore}",
                Foreground = new SolidColorBrush(Color.FromRgb(0xC8, 0xC8, 0xC8)),
                FontSize = 14, FontWeight = FontWeights.Bold,
                TextAlignment = TextAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(visText, 4);
            grid.Children.Add(visText);

            // Dégâts
            var dmgText = new TextBlock
            {
                Text = string.Format(Loc.I.T.Analysis.PostGame.DamageShort, (player.TotalDamage / 1000.0).ToString("F1", Loc.I.Culture)),
                Foreground = new SolidColorBrush(Color.FromRgb(0xFF, 0x98, 0x00)),
                FontSize = 14, FontWeight = FontWeights.Bold,
                TextAlignment = TextAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(dmgText, 5);
            grid.Children.Add(dmgText);

            // Items
            var itemsPanel = new WrapPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 0, 0) };
            // The trinket is added last, and only for ids above zero. Append yields a new sequence
            // and leaves ItemIds unchanged.
            var allItems = player.TrinketId > 0
                ? player.ItemIds.Append(player.TrinketId)
                : player.ItemIds;
            foreach (var itemId in allItems)
            {
                var itemImg = new System.Windows.Controls.Image { Width = 28, Height = 28, Margin = new Thickness(1) };
                try
                {
                    // Looks the id up in the loaded item catalogue. For an unknown id the icon
                    // comes from a URL built from the raw id, and the tooltip shows the number
                    // itself.
                    var item = Services.DDragonItemService.Items.FirstOrDefault(i => i.Id == itemId);
                    var url = item?.IconUrl ?? $"https://ddragon.leagueoflegends.com/cdn/15.8.1/img/item/{itemId}.png";
                    var bmp = new System.Windows.Media.Imaging.BitmapImage();
                    bmp.BeginInit(); bmp.UriSource = new Uri(url); bmp.DecodePixelWidth = 28; bmp.EndInit();
                    itemImg.Source = bmp;
                    itemImg.ToolTip = item?.Name ?? itemId.ToString();
                }
                catch { }
                itemsPanel.Children.Add(itemImg);
            }
            Grid.SetColumn(itemsPanel, 6);
            grid.Children.Add(itemsPanel);

            // Only the local player's row gets a tint and a one-pixel border. Other rows are
            // transparent with no border, and they use the same padding so columns stay aligned.
            return new Border
            {
                Background = isLocal
                    ? new SolidColorBrush(Color.FromArgb(30, 124, 131, 253))
                    : new SolidColorBrush(Color.FromArgb(0, 0, 0, 0)),
                BorderBrush = isLocal
                    ? new SolidColorBrush(Color.FromArgb(60, 124, 131, 253))
                    : null,
                BorderThickness = isLocal ? new Thickness(1) : new Thickness(0),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(4, 4, 4, 4),
                Margin = new Thickness(0, 1, 0, 1),
                Child = grid
            };
        }

        /// <summary>
        /// One horizontal row per event. The time column has a fixed width of 50 so the
        /// descriptions start at the same x position, and a description wraps when it is too long.
        /// </summary>
        private Border BuildTimeline(List<Services.RiotService.PostGameEvent> events)
        {
            var panel = new StackPanel();
            foreach (var evt in events)
            {
                var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 4) };
                row.Children.Add(new TextBlock
                {
                    Text = evt.TimeFormatted,
                    Foreground = new SolidColorBrush(Color.FromRgb(0x7C, 0x83, 0xFD)),
                    FontSize = 11, FontWeight = FontWeights.Bold,
                    Width = 50, VerticalAlignment = VerticalAlignment.Center
                });
                row.Children.Add(new TextBlock
                {
                    Text = $"{evt.Icon} {evt.Description}",
                    Foreground = new SolidColorBrush(Color.FromRgb(0xB4, 0xB4, 0xC8)),
                    FontSize = 11, VerticalAlignment = VerticalAlignment.Center,
                    TextWrapping = TextWrapping.Wrap
                });
                panel.Children.Add(row);
            }

            return new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(40, 30, 30, 60)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(60, 100, 100, 180)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(12, 10, 12, 10),
                Margin = new Thickness(0, 0, 0, 16),
                Child = panel
            };
        }

        /// <summary>
        /// Shared heading style for every section added by DisplayMatch.
        /// </summary>
        private TextBlock MakeSectionTitle(string text)
        {
            return new TextBlock
            {
                Text = text,
                Foreground = new SolidColorBrush(Color.FromRgb(0x7C, 0x83, 0xFD)),
                FontSize = 14,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 0, 0, 8)
            };
        }

        // ── Persistence ───────────────────────────────

        private string LoadRiotId()
        {
            // Returns "" both when the file is missing and when reading fails, so the constructor
            // falls back to the placeholder.
            try { return File.Exists(_riotIdPath) ? File.ReadAllText(_riotIdPath) : ""; }
            catch { return ""; }
        }

        private void SaveRiotId(string id)
        {
            // Creates the folder first, which does nothing if it already exists. Any write error
            // is swallowed so the analysis goes on without persisting.
            try { Directory.CreateDirectory(Path.GetDirectoryName(_riotIdPath)!); File.WriteAllText(_riotIdPath, id); }
            catch { }
        }
    }
}
