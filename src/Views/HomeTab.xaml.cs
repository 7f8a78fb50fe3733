/*
 * The home tab decides which League account to display and loads that account's match history into
 * ContentArea. The account can be the one detected through the LCU, a remembered detected account,
 * or a manually tracked Riot ID. A TabLoader runs DetectAndLoadAsync as its fetch body, and
 * RenderHome draws only the error view. User picks in AccountBox go through LoadSelectedAccount,
 * which runs loads ad hoc on the same loader. These paths share _currentKey, _stickyTrackedKey,
 * _currentIsTracked and _lcuConnected. Combo items carry "lcu:" or "trk:" tags, and the
 * equipped-cosmetics strip is only built for non-tracked accounts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;

namespace Logiciel_Assistant_LOL.Views
{
    public partial class HomeTab : UserControl, ILocalizable
    {
        /// <summary>
        /// The history view built by the last successful load. OnMatchSelected's back action
        /// returns to this same instance. When it is null, DetectAndLoadAsync reloads even if the
        /// key already matches, which is why Refresh and removal null it.
        /// </summary>
        private MatchHistoryView? _historyView;
        private string? _currentKey; // key of the account last loaded (raw PUUID, no lcu:/trk: prefix)
        private readonly TabLoader _loader;
        private string? _stickyTrackedKey;   // persists the tracked account selection independent of LCU detection
        /// <summary>
        /// True while a tracked account is displayed. It picks the read-only chrome and blocks
        /// cosmetics, and LoadCosmeticsAsync checks it again after its await.
        /// </summary>
        private bool _currentIsTracked;
        /// <summary>
        /// Set on every detection pass. RelocalizeUi only rewrites the status text when this is
        /// false, because the connected text embeds a player label formatted at detection time.
        /// </summary>
        private bool _lcuConnected;

        // Locale-derived status text shown while the LCU is connected.
        private string _lcuConnectedText = Loc.I.T.Light.Home.LcuNotDetected;

        public HomeTab()
        {
            InitializeComponent();

            // DetectAndLoadAsync is the whole fetch body and RenderHome is the phase callback. The
            // error view wires its retry button to _loader.Reload.
            _loader = new TabLoader(this,
                ct => DetectAndLoadAsync(ct),
                (phase, ex) => RenderHome(phase, ex),
                retryable: true);

            // Initial fill preselects the last-used detected account. SelectionChanged is detached
            // while PopulateAccountBox selects, so no load starts here; loading is left to the
            // TabLoader.
            PopulateAccountBox(AccountService.GetLastUsed()?.Puuid);

            // The rotation strip has its own view model and does not depend on which account is
            // selected.
            var rotation = new ViewModels.Accueil.RotationViewModel();
            RotationStrip.DataContext = rotation;
            rotation.LoadRotation();

            // Re-fetch cosmetics whenever the Forge session changes (login). Marshalled
            // onto the UI thread, since the handler builds WPF controls.
            if (Services.ForgeService.Instance != null)
                Services.ForgeService.Instance.SessionChanged += () =>
                    Dispatcher.Invoke(() => LoadCosmeticsAsync());

            // Re-show the equipped-cosmetics strip when the release gate opens (via the
            // master ecailles flag) after this tab is already on screen.
            FeatureFlagService.FlagsChanged += () =>
                Dispatcher.InvokeAsync(() => LoadCosmeticsAsync());
        }

        /// <summary>
        /// While connected, the status text keeps the language it was formatted in until the next
        /// detection pass rebuilds _lcuConnectedText.
        /// </summary>
        public void RelocalizeUi()
        {
            // The live child view relocalizes itself.
            if (!_lcuConnected)
            {
                _lcuConnectedText = Loc.I.T.Light.Home.LcuNotDetected;
                LcuStatusText.Text = _lcuConnectedText;
            }
            (ContentArea?.Content as ILocalizable)?.RelocalizeUi();
        }

        // Renders ONLY on failure — empty/missing data (no connection / no tracked account)
        // is a valid result, not an error. The whole body (detect-then-load) is one
        // retryable fetch, so a fault here is a real load failure rather than "no LCU".
        private void RenderHome(TabLoadPhase phase, Exception? ex)
        {
            // Loading and success phases are ignored here, because the load methods write
            // ContentArea themselves, including status labels for "no match" cases.
            if (phase == TabLoadPhase.Error)
                ContentArea.Content = TabLoaderUi.BuildErrorView(ex, _loader.Reload);
        }

        /// <summary>
        /// Detection and account choice happen in one pass: query the client, pick a key, rebuild
        /// the combo box, then load only if the displayed account would change. For example, if
        /// tracked account X was chosen and the client then connects, the next pass keeps X because
        /// the sticky key wins.
        /// </summary>
        private async Task DetectAndLoadAsync(CancellationToken ct)
        {
            // 1. Try LCU
            string? lcuPuuid = null;
            // WaitAsync stops waiting when ct is cancelled, but the underlying LCU call keeps
            // running because it is not given the token.
            var summoner = await LcuService.GetCurrentSummonerAsync().WaitAsync(ct);
            // When the call yields no summoner, the pattern fails and the pass treats the client
            // as not connected.
            if (summoner is var (puuid, name, gn, gt))
            {
                // Recording the detected account makes it appear under the detected-accounts
                // header, and makes it findable in AccountService.Accounts further down.
                AccountService.AddOrUpdate(puuid, name, gn, gt);
                lcuPuuid = puuid;
                _lcuConnected = true;
                // When gn is non-empty the label is gn#gt; otherwise it falls back to name.
                _lcuConnectedText = !string.IsNullOrEmpty(gn)
                    ? string.Format(Loc.I.T.Light.Home.LcuConnected, gn + "#" + gt)
                    : string.Format(Loc.I.T.Light.Home.LcuConnected, name);
            }
            else
                _lcuConnected = false;

            // 2. Resolve which account to display — sticky tracked takes precedence.
            string? keyToLoad;
            bool isTracked;

            // The sticky key wins only while that tracked account still exists. Once it is
            // removed, the pass falls through to the LCU or last-used account.
            if (_stickyTrackedKey != null && TrackedAccountService.All.Any(a => a.RealPuuid == _stickyTrackedKey))
            {
                keyToLoad = _stickyTrackedKey;
                isTracked = true;
            }
            else if (_lcuConnected)
            {
                keyToLoad = lcuPuuid;
                isTracked = false;
            }
            else
            {
                // Without a client, the pass keeps whatever is shown, or else the last-used
                // detected account. isTracked is recomputed because _currentKey may hold a tracked
                // RealPuuid.
                keyToLoad = _currentKey ?? AccountService.GetLastUsed()?.Puuid;
                isTracked = keyToLoad != null && TrackedAccountService.All.Any(a => a.RealPuuid == keyToLoad);
            }

            // 3. Populate box BEFORE loading data.
            // Suppresses SelectionChanged internally — see PopulateAccountBox rationale.
            PopulateAccountBox(keyToLoad);

            // 4. Load data (skipped only when the matching account is already loaded).
            if (keyToLoad != null && (keyToLoad != _currentKey || _historyView == null))
            {
                // Both load methods set _currentKey and apply the chrome themselves, which is why
                // this branch returns and skips step 5.
                if (isTracked)
                {
                    var trackedAcc = TrackedAccountService.All.FirstOrDefault(a => a.RealPuuid == keyToLoad);
                    if (trackedAcc != null) await LoadForTrackedAsync(trackedAcc, ct);
                }
                else
                {
                    var acc = AccountService.Accounts.FirstOrDefault(a => a.Puuid == keyToLoad);
                    if (acc != null) await LoadForAccountAsync(acc, ct);
                }
                // This return also applies when the account was not found in its service, so
                // nothing is loaded and the chrome is left unchanged.
                return;
            }

            // 5. Refresh LCU/tracked chrome when the load was skipped.
            _currentIsTracked = isTracked && keyToLoad != null;
            // Re-applying the chrome also re-fetches cosmetics for a non-tracked account, so the
            // dot and strip follow connection changes without a reload.
            ApplyChromeForDisplayedAccount();
        }

        // Sets LCU dot + cosmetics visibility for whatever account is currently displayed
        // (and reloads cosmetics for the LCU account).
        private void ApplyChromeForDisplayedAccount()
        {
            // The tracked branch returns before LoadCosmeticsAsync, so the strip stays hidden for
            // read-only accounts.
            if (_currentIsTracked)
            {
                LcuDot.Fill = new SolidColorBrush(Color.FromRgb(0x7F, 0x77, 0xDD));
                LcuStatusText.Text = Loc.I.T.Light.Home.TrackedAccountReadOnly;
                HideCosmetics();
                return;
            }

            if (_lcuConnected)
            {
                LcuDot.Fill = new SolidColorBrush(Color.FromRgb(0x4C, 0xAF, 0x50));
                LcuStatusText.Text = _lcuConnectedText;
            }
            else
            {
                // Without a client, the dot and text fall back to the "not detected" state, but
                // cosmetics are still attempted for the displayed detected account.
                LcuDot.Fill = new SolidColorBrush(Color.FromRgb(0x50, 0x50, 0x50));
                LcuStatusText.Text = Loc.I.T.Light.Home.LcuNotDetected;
            }

            // Load cosmetics — only for the LCU account (the real one).
            _ = LoadCosmeticsAsync();
        }

        /// <summary>
        /// Rebuilds the list as detected accounts first, then tracked ones, each sorted newest
        /// LastUsed first and preceded by a disabled header. selectPuuid is a raw key without
        /// prefix. If no accounts exist, only nothing is added and the selection stays empty.
        /// </summary>
        private void PopulateAccountBox(string? selectPuuid)
        {
            // Detach the handler while rebuilding: setting SelectedItem below would otherwise
            // fire it and overwrite _stickyTrackedKey.
            AccountBox.SelectionChanged -= AccountBox_SelectionChanged;

            // Clearing removes the old selection. Because the handler is already detached, this
            // clear cannot trigger a load.
            AccountBox.Items.Clear();

            var lcuAccounts = AccountService.Accounts.OrderByDescending(a => a.LastUsed).ToList();
            if (lcuAccounts.Count > 0)
            {
                AccountBox.Items.Add(MakeHeaderItem(Loc.I.T.Light.Home.DetectedAccounts));
                foreach (var acc in lcuAccounts)
                    AccountBox.Items.Add(new ComboBoxItem { Content = acc.Label, Tag = "lcu:" + acc.Puuid });
            }

            var trackedAccounts = TrackedAccountService.All.OrderByDescending(a => a.LastUsed).ToList();
            if (trackedAccounts.Count > 0)
            {
                AccountBox.Items.Add(MakeHeaderItem(Loc.I.T.Light.Home.TrackedAccounts));
                foreach (var acc in trackedAccounts)
                    AccountBox.Items.Add(new ComboBoxItem { Content = acc.Label, Tag = "trk:" + acc.RealPuuid });
            }

            // An unknown or null key falls back to the first enabled item, which is the newest
            // detected account, or the newest tracked one if there are none.
            if (selectPuuid != null) SelectByRawKey(selectPuuid);
            if (AccountBox.SelectedItem == null) SelectFirstSelectable();

            // Removing a handler that is not attached is a no-op, so the detach-then-attach pair
            // always leaves exactly one subscription.
            AccountBox.SelectionChanged += AccountBox_SelectionChanged;
            UpdateRemoveButton();
        }

        /// <summary>
        /// Headers are disabled so SelectFirstSelectable skips them and the user cannot pick them.
        /// They also have no Tag, so the tag checks ignore them.
        /// </summary>
        private static ComboBoxItem MakeHeaderItem(string text) => new()
        {
            Content = text,
            IsEnabled = false,
            FontWeight = FontWeights.Bold,
            Foreground = new SolidColorBrush(Color.FromRgb(0x77, 0x77, 0x99))
        };

        /// <summary>
        /// Matches the raw key against either prefix and takes the first hit in list order. If the
        /// same key were listed as both detected and tracked, the detected entry would be chosen.
        /// </summary>
        private void SelectByRawKey(string rawKey)
        {
            // Every item is a ComboBoxItem, because PopulateAccountBox is the only place that adds
            // items.
            foreach (ComboBoxItem item in AccountBox.Items)
            {
                if (item.Tag is not string tag) continue;
                if (tag == "lcu:" + rawKey || tag == "trk:" + rawKey)
                {
                    AccountBox.SelectedItem = item;
                    return;
                }
            }
        }

        /// <summary>
        /// Used when no key matched; leaves the selection empty if the list holds only headers or
        /// nothing at all.
        /// </summary>
        private void SelectFirstSelectable()
        {
            foreach (ComboBoxItem item in AccountBox.Items)
            {
                if (item.IsEnabled)
                {
                    AccountBox.SelectedItem = item;
                    return;
                }
            }
        }

        private void AccountBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
            => LoadSelectedAccount();

        // Loads the currently selected AccountBox item. Called from the SelectionChanged handler
        // (user action) AND from TryAddTrackedAsync after a new tracked account is added.
        private void LoadSelectedAccount()
        {
            UpdateRemoveButton();

            // A cleared selection, or an item without a string tag, stops here after the remove
            // button has been updated.
            if (AccountBox.SelectedItem is not ComboBoxItem item || item.Tag is not string tag) return;

            if (tag.StartsWith("lcu:"))
            {
                // Clear sticky — user switched away to/remained on a detected account.
                _stickyTrackedKey = null;

                // Both prefixes are four characters long, so slicing from index 4 yields the raw
                // key.
                var key = tag[4..];
                // Reselecting the account already shown does nothing, which avoids reloading the
                // history view.
                if (key == _currentKey) return;
                AccountService.SetLastUsed(key);
                var acc = AccountService.Accounts.FirstOrDefault(a => a.Puuid == key);
                if (acc != null)
                    _loader.RunAdHoc(ct => LoadForAccountAsync(acc, ct));
            }
            else if (tag.StartsWith("trk:"))
            {
                // Always assign sticky, even if already current — protects against LCU
                // connecting between this selection and the next detection tick.
                var realPuuid = tag[4..];
                _stickyTrackedKey = realPuuid;

                // Returns only after the sticky key has been set, so reselecting the current
                // tracked account still pins it.
                if (realPuuid == _currentKey) return;
                TrackedAccountService.SetLastUsed(realPuuid);
                var acc = TrackedAccountService.All.FirstOrDefault(a => a.RealPuuid == realPuuid);
                if (acc != null)
                    _loader.RunAdHoc(ct => LoadForTrackedAsync(acc, ct));
            }
        }

        /// <summary>
        /// The remove button is shown only when a tracked entry is selected.
        /// </summary>
        private void UpdateRemoveButton()
        {
            RemoveTrackedBtn.Visibility = AccountBox.SelectedItem is ComboBoxItem item
                && item.Tag is string tag && tag.StartsWith("trk:")
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        /// <summary>
        /// The add button toggles the panel. Opening it hides both the add and remove buttons until
        /// HideAddPanel restores them.
        /// </summary>
        private void AddTracked_Click(object sender, RoutedEventArgs e)
        {
            if (AddTrackedPanel.Visibility == Visibility.Visible)
            {
                HideAddPanel();
                return;
            }
            AddTrackedError.Visibility = Visibility.Collapsed;
            AddTrackedBtn.Visibility = Visibility.Collapsed;
            RemoveTrackedBtn.Visibility = Visibility.Collapsed;
            AddTrackedPanel.Visibility = Visibility.Visible;
            TrackedRiotIdBox.Text = "";
            TrackedRiotIdBox.Focus();
        }

        private void CancelAdd_Click(object sender, RoutedEventArgs e) => HideAddPanel();

        private void HideAddPanel()
        {
            AddTrackedPanel.Visibility = Visibility.Collapsed;
            AddTrackedError.Visibility = Visibility.Collapsed;
            TrackedRiotIdBox.Text = "";
            AddTrackedBtn.Visibility = Visibility.Visible;
            UpdateRemoveButton();
        }

        /// <summary>
        /// Enter submits and Escape cancels. Marking the key as handled keeps it from also reaching
        /// other handlers in the window.
        /// </summary>
        private void TrackedRiotIdBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                e.Handled = true;
                _ = TryAddTrackedAsync();
            }
            else if (e.Key == System.Windows.Input.Key.Escape)
            {
                e.Handled = true;
                HideAddPanel();
            }
        }

        private void ConfirmAdd_Click(object sender, RoutedEventArgs e) => _ = TryAddTrackedAsync();

        /// <summary>
        /// Expects exactly one '#' with non-blank text on both sides. "Name#EUW" splits into
        /// ["Name","EUW"] and is accepted. "Name#A#B" gives three parts and "#EUW" has a blank
        /// name, so both are rejected before any network call.
        /// </summary>
        private async Task TryAddTrackedAsync()
        {
            var raw   = TrackedRiotIdBox.Text?.Trim() ?? "";
            var parts = raw.Split('#');
            if (parts.Length != 2 || string.IsNullOrWhiteSpace(parts[0]) || string.IsNullOrWhiteSpace(parts[1]))
            {
                ShowAddError(Loc.I.T.Light.Home.InvalidRiotIdFormat);
                return;
            }

            var gameName = parts[0].Trim();
            var tagLine  = parts[1].Trim();

            // The input box and confirm button stay disabled until the finally block, even when an
            // early return happens after the lookup.
            SetAddBusy(true);
            AddTrackedError.Visibility = Visibility.Collapsed;

            try
            {
                var puuid = await RiotService.GetPuuidAsync($"{gameName}#{tagLine}");

                // A null or empty PUUID from the lookup means the Riot ID was not found, so
                // nothing is stored.
                if (string.IsNullOrEmpty(puuid))
                {
                    ShowAddError(string.Format(Loc.I.T.Light.Home.RiotIdNotFound, gameName + "#" + tagLine));
                    return;
                }

                // The region is always stored as "euw1", whatever the account's actual server.
                TrackedAccountService.AddOrUpdate(new TrackedAccount
                {
                    RealPuuid = puuid,
                    GameName  = gameName,
                    TagLine   = tagLine,
                    Region    = "euw1"
                });

                HideAddPanel();
                // PopulateAccountBox selects the new account while its handler is detached, so
                // LoadSelectedAccount must be called explicitly to load it and set the sticky key.
                PopulateAccountBox(puuid);
                LoadSelectedAccount();
            }
            catch (Exception)
            {
                ShowAddError(Loc.I.T.Light.Home.VerifyNetworkError);
            }
            finally
            {
                SetAddBusy(false);
            }
        }

        private void SetAddBusy(bool busy)
        {
            ConfirmAddBtn.IsEnabled = !busy;
            TrackedRiotIdBox.IsEnabled = !busy;
            ConfirmAddBtn.Content = busy ? Loc.I.T.Light.Home.Verifying : Loc.I.T.Light.Home.Add;
        }

        private void ShowAddError(string msg)
        {
            AddTrackedError.Text = msg;
            AddTrackedError.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Only a selected tracked entry can be removed, and only after the user confirms with Yes.
        /// </summary>
        private void RemoveTracked_Click(object sender, RoutedEventArgs e)
        {
            if (AccountBox.SelectedItem is not ComboBoxItem item
                || item.Tag is not string tag || !tag.StartsWith("trk:"))
                return;

            var realPuuid = tag[4..];
            var acc = TrackedAccountService.All.FirstOrDefault(a => a.RealPuuid == realPuuid);
            var name = acc?.Label ?? Loc.I.T.Light.Home.ThisAccount;

            if (MessageBox.Show(
                    string.Format(Loc.I.T.Light.Home.UntrackConfirm, name),
                    Loc.I.T.Light.Home.UntrackTitle,
                    MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                return;

            // Captured before Remove, since the view state still refers to the account being
            // deleted.
            var wasViewingRemoved = _currentKey == realPuuid;
            TrackedAccountService.Remove(realPuuid);

            if (wasViewingRemoved)
            {
                // Clear ALL current-view state BEFORE PopulateAccountBox so the next selection
                // is loaded afresh. Leaving _stickyTrackedKey set would also be wrong: the
                // previously viewed tracked account no longer exists in TrackedAccountService.
                _stickyTrackedKey = null;
                _currentKey       = null;
                _historyView      = null;

                PopulateAccountBox(AccountService.GetLastUsed()?.Puuid);
                // The fresh selection is loaded explicitly because PopulateAccountBox does not
                // fire SelectionChanged. If nothing is left to select, the tab shows the
                // no-account label.
                if (AccountBox.SelectedItem != null)
                    LoadSelectedAccount();
                else
                {
                    _currentIsTracked = false;
                    ApplyChromeForDisplayedAccount();
                    ContentArea.Content = MakeStatusLabel(Loc.I.T.Light.Home.NoAccount);
                }
            }
            else
                PopulateAccountBox(_currentKey);
        }

        /// <summary>
        /// The key is the client PUUID, while match data needs the Riot PUUID. A stored RealPuuid
        /// is used directly; otherwise it is resolved from GameName#GameTag and saved with
        /// SetRealPuuid, so later loads skip that lookup.
        /// </summary>
        private async Task LoadForAccountAsync(KnownAccount acc, CancellationToken ct)
        {
            _currentIsTracked = false;
            ApplyChromeForDisplayedAccount();

            // Set before the first await, so a detection pass running meanwhile sees this account
            // as current and does not start a duplicate load.
            _currentKey = acc.Puuid;
            ContentArea.Content = MakeStatusLabel(Loc.I.T.Light.Home.LoadingMatches);

            string realPuuid;
            List<RiotService.MatchSummary> summaries;

            if (!string.IsNullOrEmpty(acc.RealPuuid))
            {
                realPuuid = acc.RealPuuid;
                summaries = await RiotService.LoadSummariesByPuuidAsync(realPuuid).WaitAsync(ct);
            }
            else if (!string.IsNullOrEmpty(acc.GameName) && !string.IsNullOrEmpty(acc.GameTag))
            {
                var riotId = acc.GameName + "#" + acc.GameTag;
                (realPuuid, summaries) = await RiotService.LoadSummariesByRiotIdAsync(riotId).WaitAsync(ct);
                if (!string.IsNullOrEmpty(realPuuid))
                    AccountService.SetRealPuuid(acc.Puuid, realPuuid);
            }
            else
            {
                ContentArea.Content = MakeStatusLabel(Loc.I.T.Light.Home.RiotIdUnavailable);
                return;
            }

            // An empty resolved PUUID means the Riot ID lookup found no player.
            if (string.IsNullOrEmpty(realPuuid))
            {
                ContentArea.Content = MakeStatusLabel(Loc.I.T.Light.Home.NoMatch);
                return;
            }

            // Copied into a local so the filter and match lambdas hold this account's PUUID for
            // the lifetime of the view.
            var puuid = realPuuid;
            // Rune data is loaded before the view is built.
            await DDragonRunesService.LoadAsync().WaitAsync(ct);
            // The view re-queries with the filter's DesiredCount, adding a SeasonStart lower bound
            // only when the Season filter is on. Single matches are fetched for the same PUUID.
            _historyView = new MatchHistoryView(puuid, summaries,
                filter => RiotService.LoadSummariesByPuuidAsync(puuid, filter.DesiredCount,
                    filter.Season ? (DateTime?)RiotService.SeasonStart : null),
                matchId => RiotService.GetMatchAsync(matchId, puuid));
            _historyView.MatchSelected += OnMatchSelected;
            ContentArea.Content = _historyView;
        }

        /// <summary>
        /// Mirrors LoadForAccountAsync, but a PUUID resolved from the Riot ID is not written back
        /// to TrackedAccountService.
        /// </summary>
        private async Task LoadForTrackedAsync(TrackedAccount acc, CancellationToken ct)
        {
            _currentIsTracked = true;
            ApplyChromeForDisplayedAccount();

            // When RealPuuid is empty, _currentKey becomes empty, so SelectByRawKey and the sticky
            // checks cannot match this account.
            _currentKey = acc.RealPuuid;
            ContentArea.Content = MakeStatusLabel(Loc.I.T.Light.Home.LoadingMatches);

            string puuid;
            List<RiotService.MatchSummary> summaries;

            if (!string.IsNullOrEmpty(acc.RealPuuid))
            {
                puuid = acc.RealPuuid;
                summaries = await RiotService.LoadSummariesByPuuidAsync(puuid).WaitAsync(ct);
            }
            else if (!string.IsNullOrEmpty(acc.GameName) && !string.IsNullOrEmpty(acc.TagLine))
            {
                var riotId = acc.GameName + "#" + acc.TagLine;
                (puuid, summaries) = await RiotService.LoadSummariesByRiotIdAsync(riotId).WaitAsync(ct);
            }
            else
            {
                ContentArea.Content = MakeStatusLabel(Loc.I.T.Light.Home.RiotIdUnavailableTracked);
                return;
            }

            if (string.IsNullOrEmpty(puuid))
            {
                ContentArea.Content = MakeStatusLabel(Loc.I.T.Light.Home.NoMatch);
                return;
            }

            var p = puuid;
            await DDragonRunesService.LoadAsync().WaitAsync(ct);
            _historyView = new MatchHistoryView(p, summaries,
                filter => RiotService.LoadSummariesByPuuidAsync(p, filter.DesiredCount,
                    filter.Season ? (DateTime?)RiotService.SeasonStart : null),
                matchId => RiotService.GetMatchAsync(matchId, p));
            _historyView.MatchSelected += OnMatchSelected;
            ContentArea.Content = _historyView;
        }

        /// <summary>
        /// The detail view replaces the history. Going back restores the same _historyView
        /// instance, so its filter and scroll state are not rebuilt.
        /// </summary>
        private void OnMatchSelected(RiotService.PostGameMatch match, string puuid)
        {
            var detail = new MatchDetailView(match, puuid);
            detail.BackRequested += () => ContentArea.Content = _historyView;
            ContentArea.Content = detail;
        }

        // Refresh — re-run detection. Used after LCU deco/recon or after the user adds
        // a new tracked account somewhere and wants the home to recheck.
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            _currentKey   = null;
            _historyView  = null;
            LcuService.Disconnect();
            _loader.Reload();
        }

        // ── Equipped cosmetics ──────────────────────────────────────────

        private async Task LoadCosmeticsAsync()
        {
            // Any failure, including a failed inventory fetch, hides the strip instead of
            // surfacing an error.
            try
            {
                // Cosmetics never apply to tracked (read-only) accounts.
                if (_currentIsTracked)
                {
                    HideCosmetics();
                    return;
                }
                // Gated on the master ecailles flag and the cosmetics flag.
                if (!LaunchTabs.AreOpen("ecailles_enabled", "cosmetics_enabled"))
                {
                    HideCosmetics();
                    return;
                }
                var forge = ForgeService.Instance;
                if (forge == null) { HideCosmetics(); return; }

                var inventory = await forge.GetInventoryAsync();
                // Re-check after the await: a tracked account may have been selected while
                // we were fetching, in which case applying LCU cosmetics would show the
                // wrong account's icon/badges.
                if (_currentIsTracked) { HideCosmetics(); return; }
                // Only equipped items are passed on; BuildCosmeticsBar then picks slots by
                // CosmeticType.
                BuildCosmeticsBar(inventory.Where(i => i.IsEquipped).ToList());
            }
            catch { HideCosmetics(); }
        }

        private void HideCosmetics()
        {
            CosmeticsBar.Children.Clear();
            CosmeticsBar.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Builds an avatar cell with an optional overlaid frame, then one chip per equipped badge.
        /// Only the first avatar and first frame are used. The strip is hidden again when nothing
        /// was added.
        /// </summary>
        private void BuildCosmeticsBar(List<ForgeService.OwnedCosmetic> list)
        {
            CosmeticsBar.Children.Clear();

            var avatar   = list.FirstOrDefault(c => c.CosmeticType == "avatar");
            var frame    = list.FirstOrDefault(c => c.CosmeticType == "avatar_frame");
            var badges   = list.Where(c => c.CosmeticType == "badge").ToList();

            var avatarImgUrl = avatar?.Cosmetic?.ImageUrl;
            // An avatar without an image URL skips the whole cell, including its frame.
            if (avatar != null && !string.IsNullOrEmpty(avatarImgUrl))
            {
                var grid = new Grid
                {
                    Width = 24,
                    Height = 24,
                    Margin = new Thickness(0, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center
                };

                var badge = new TextBlock
                {
                    Text = "🐉", FontSize = 12,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };

                // The image starts collapsed next to a placeholder glyph. CosmeticImageLoader
                // receives both and decides which one stays visible. The clip rounds the 24×24
                // corners.
                var image = new Image
                {
                    Stretch = System.Windows.Media.Stretch.UniformToFill,
                    Visibility = Visibility.Collapsed,
                    Clip = new RectangleGeometry(new Rect(0, 0, 24, 24), 4, 4)
                };

                grid.Children.Add(badge);
                grid.Children.Add(image);
                CosmeticImageLoader.Load(image, badge, avatarImgUrl);

                // Equipped frame, drawn over the avatar. Skipped when none is equipped.
                var frameImgUrl = frame?.Cosmetic?.ImageUrl;
                if (frame != null && !string.IsNullOrEmpty(frameImgUrl))
                {
                    // The frame is added after the avatar image, so it draws on top of it. It gets
                    // a throwaway Border as its fallback element, so no placeholder appears for
                    // it.
                    var frameImage = new Image
                    {
                        Stretch = System.Windows.Media.Stretch.UniformToFill,
                    };
                    grid.Children.Add(frameImage);
                    CosmeticImageLoader.Load(frameImage, new Border(), frameImgUrl);
                }

                CosmeticsBar.Children.Add(grid);
            }

            foreach (var g in badges)
            {
                // Each badge is an 18×18 chip whose tooltip is the cosmetic's name. If the badge
                // has no image URL, only the glyph is shown.
                var chip = new Border
                {
                    Width = 18, Height = 18, Margin = new Thickness(0, 0, 4, 0),
                    CornerRadius = new CornerRadius(3),
                    Background = new SolidColorBrush(Color.FromArgb(24, 255, 255, 255)),
                    ToolTip = g.Cosmetic?.Name,
                    VerticalAlignment = VerticalAlignment.Center
                };

                var badge = new TextBlock
                {
                    Text = "🏅", FontSize = 9,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };

                var image = new Image
                {
                    Width = 16,
                    Height = 16,
                    Stretch = System.Windows.Media.Stretch.UniformToFill,
                    Visibility = Visibility.Collapsed
                };

                var grid = new Grid();
                grid.Children.Add(badge);
                grid.Children.Add(image);
                chip.Child = grid;

                var badgeImgUrl = g.Cosmetic?.ImageUrl;
                if (!string.IsNullOrEmpty(badgeImgUrl))
                    CosmeticImageLoader.Load(image, badge, badgeImgUrl);

                CosmeticsBar.Children.Add(chip);
            }

            // Counting children covers the case where only badges, or nothing at all, were added.
            CosmeticsBar.Visibility = CosmeticsBar.Children.Count > 0
                ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// A centred grey message used for every loading or empty state in ContentArea.
        /// </summary>
        private static UIElement MakeStatusLabel(string text) => new TextBlock
        {
            Text = text,
            Foreground = new SolidColorBrush(Color.FromRgb(0x78, 0x78, 0x8C)),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 14,
            Margin = new Thickness(0, 60, 0, 0)
        };
    }
}
