using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Services;

namespace Logiciel_Assistant_LOL.Views
{
    /// <summary>
    /// Fenêtre principale : barre de titre maison, barre latérale des onglets par groupe, onglet
    /// choisi au centre (créé à sa première ouverture), langue, bandeau de la base de test.
    /// Les onglets fermés par leur drapeau de lancement (<see cref="LaunchTabs"/>) sont masqués.
    /// </summary>
    public partial class Accueil : Window
    {
        /// <summary>Un onglet de la barre latérale : son tag, son libellé, son groupe, sa vue (null = à venir).</summary>
        private sealed record NavEntry(string Tag, Func<NavTabsDict, string> Label, Func<NavGroupsDict, string> Group,
            Func<FrameworkElement>? Create);

        private static readonly NavEntry[] Entries =
        {
            new("overlay", t => t.Overlay, g => g.Overlay, () => new OverlayConfigTab()),
            new("todo", t => t.Todo, g => g.Overlay, () => new TodoTab()),
            new("home", t => t.Home, g => g.Navigation, () => new HomeTab()),
            new("livegame", t => t.LiveGame, g => g.Navigation, () => new LiveGameTab()),
            new("champions", t => t.Champions, g => g.Navigation, () => new ChampionsTab()),
            new("patchnotes", t => t.PatchNotes, g => g.Navigation, () => new PatchNotesTab()),
            new("forge", t => t.Quests, g => g.Forge, () => new QuestsTab()),
            new("boutique", t => t.Shop, g => g.Forge, () => new ShopTab()),
            new("equipement", t => t.Equipment, g => g.Forge, () => new EquipmentTab()),
            new("junglepath", t => t.JunglePath, g => g.Customisation, () => new JunglePathTab()),
            new("scenarios", t => t.Scenarios, g => g.Customisation, () => new ScenariosTab()),
            new("builds", t => t.ItemBuilds, g => g.Customisation, () => new BuildTab()),
            new("workshop", t => t.WorkshopBuilds, g => g.Workshop, () => new WorkshopTab()),
            new("workshopjungle", t => t.WorkshopJungle, g => g.Workshop, () => new JungleWorkshopTab()),
            new("matchup", t => t.MatchUp, g => g.AiAnalysis, () => new MatchUpTab()),
            new("postgame", t => t.PostGame, g => g.AiAnalysis, () => new PostGameTab()),
            new("tournaments", t => t.Tournaments, g => g.ComingSoon, null),
        };

        private const string DefaultTag = "home";

        private readonly Dictionary<string, FrameworkElement> _tabs = new();
        private readonly Dictionary<string, Button> _buttons = new();
        private string? _currentTag;
        private bool _languageReady;

        public Accueil()
        {
            InitializeComponent();
            LanguageBox.SelectedIndex = Loc.I.Current == Lang.En ? 1 : 0;
            _languageReady = true;
            ApplyTexts();
            FeatureFlagService.FlagsChanged += OnFlagsChanged;
            Closed += (_, _) => FeatureFlagService.FlagsChanged -= OnFlagsChanged;
            if (App.Auth != null) { App.Auth.SessionChanged += OnSessionChanged; }
            if (ForgeService.Instance != null) { ForgeService.Instance.BalanceChanged += OnBalanceChanged; }
            Closed += (_, _) =>
            {
                if (App.Auth != null) { App.Auth.SessionChanged -= OnSessionChanged; }
                if (ForgeService.Instance != null) { ForgeService.Instance.BalanceChanged -= OnBalanceChanged; }
            };
            _ = RefreshAccountAsync();
            Select(Entries.FirstOrDefault(e => e.Tag == DefaultTag && e.Create != null && LaunchTabs.IsOpen(e.Tag))?.Tag
                ?? Entries.FirstOrDefault(e => e.Create != null && LaunchTabs.IsOpen(e.Tag))?.Tag);
        }

        /// <summary>Ouvre l'onglet Builds Items sur le réglage de la page de runes à réécrire.</summary>
        public void ShowRunePageRewriteSetting()
        {
            Select("builds");
            (MainContent.Content as BuildTab)?.ShowRunePageSetting();
        }

        private void Select(string? tag)
        {
            var entry = Entries.FirstOrDefault(e => e.Tag == tag);
            if (entry?.Create == null || !LaunchTabs.IsOpen(entry.Tag)) { return; }
            if (!_tabs.TryGetValue(entry.Tag, out var view))
            {
                view = entry.Create();
                _tabs[entry.Tag] = view;
            }
            _currentTag = entry.Tag;
            MainContent.Content = view;
            foreach (var (t, b) in _buttons)
            {
                b.Background = t == _currentTag ? (System.Windows.Media.Brush)FindResource("BorderColor") : System.Windows.Media.Brushes.Transparent;
            }
        }

        // ── Textes et barre latérale ──

        private void ApplyTexts()
        {
            var t = Loc.I.T;
            MinimizeBtn.ToolTip = t.Nav.Chrome.Minimize;
            MaximizeBtn.ToolTip = WindowState == WindowState.Maximized ? t.Nav.Chrome.Restore : t.Nav.Chrome.Maximize;
            CloseBtn.ToolTip = t.Nav.Chrome.Close;
            LanguageLabel.Text = t.Common.LanguageLabel;
            LanguageBox.ToolTip = t.Common.LanguageTooltip;
            TestDbBannerText.Text = t.Common.TestDbBanner;
            TestDbBanner.Visibility = AppConfig.IsTestDatabase ? Visibility.Visible : Visibility.Collapsed;
            var login = t.Nav.Login;
            LoginTitle.Text = login.Title;
            LoginSubtitle.Text = login.Subtitle;
            GoogleBtn.Content = login.Google;
            GoogleWaitingText.Text = login.GoogleWaiting;
            GoogleCancelBtn.Content = login.Cancel;
            LoginCancelBtn.Content = login.Cancel;
            OrText.Text = login.Or;
            EmailLabel.Text = login.EmailLabel;
            PasswordLabel.Text = login.PasswordLabel;
            SubmitBtn.Content = login.Submit;
            SignInBtn.Content = t.Nav.Account.SignIn;
            SignOutBtn.Content = t.Nav.Account.SignOut;
            ShowAccount();
            BuildSidebar();
        }

        private void BuildSidebar()
        {
            SidebarPanel.Children.Clear();
            _buttons.Clear();
            var tabs = Loc.I.T.Nav.Tabs;
            var groups = Loc.I.T.Nav.Groups;
            foreach (var group in Entries.GroupBy(e => e.Group(groups)))
            {
                var open = group.Where(e => LaunchTabs.IsOpen(e.Tag)).ToList();
                if (open.Count == 0) { continue; }
                SidebarPanel.Children.Add(new TextBlock
                {
                    Text = group.Key,
                    FontSize = 11,
                    FontWeight = FontWeights.Bold,
                    Foreground = (System.Windows.Media.Brush)FindResource("TextDimBrush"),
                    Margin = new Thickness(8, 14, 0, 4),
                });
                foreach (var entry in open)
                {
                    SidebarPanel.Children.Add(BuildNavButton(entry, tabs));
                }
            }
            if (_currentTag != null) { Select(_currentTag); }
        }

        private Button BuildNavButton(NavEntry entry, NavTabsDict tabs)
        {
            var label = new DockPanel();
            if (entry.Create == null)
            {
                var badge = new Border
                {
                    Background = (System.Windows.Media.Brush)FindResource("BorderColor"),
                    CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(5, 0, 5, 1),
                    Child = new TextBlock { Text = tabs.SoonBadge, FontSize = 10 },
                };
                DockPanel.SetDock(badge, Dock.Right);
                label.Children.Add(badge);
            }
            label.Children.Add(new TextBlock { Text = entry.Label(tabs), VerticalAlignment = VerticalAlignment.Center });
            var button = new Button
            {
                Content = label,
                Style = (Style)FindResource("NeutralBtn"),
                Background = System.Windows.Media.Brushes.Transparent,
                BorderThickness = new Thickness(0),
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Margin = new Thickness(0, 1, 0, 1),
                IsEnabled = entry.Create != null,
            };
            button.Click += (_, _) => Select(entry.Tag);
            _buttons[entry.Tag] = button;
            return button;
        }

        // Les drapeaux changent sur un thread du pool : retour au thread UI.
        private void OnFlagsChanged() => Dispatcher.InvokeAsync(() =>
        {
            if (_currentTag != null && !LaunchTabs.IsOpen(_currentTag))
            {
                MainContent.Content = null;
                _currentTag = null;
            }
            BuildSidebar();
            if (_currentTag == null) { Select(DefaultTag); }
        });

        // ── Compte ──

        private CancellationTokenSource? _googleCts;
        private string? _tier;

        // Les onglets de la Forge montrent le compte : ils sont recréés à la connexion / déconnexion.
        private void OnSessionChanged() => Dispatcher.InvokeAsync(() =>
        {
            foreach (var tag in LaunchTabs.ForgeTabs) { _tabs.Remove(tag); }
            if (_currentTag != null && LaunchTabs.ForgeTabs.Contains(_currentTag)) { Select(_currentTag); }
            _ = RefreshAccountAsync();
        });

        private void OnBalanceChanged(int balance) => Dispatcher.InvokeAsync(ShowAccount);

        /// <summary>Palier du compte connecté, puis le rappel de renouvellement (une fois par jour et par phase).</summary>
        private async System.Threading.Tasks.Task RefreshAccountAsync()
        {
            _tier = null;
            ShowAccount();
            if (App.Auth?.IsLoggedIn != true || ForgeService.Instance is not { } forge) { return; }
            var subscription = await forge.GetSubscriptionAsync();
            _tier = subscription?.Tier;
            ShowAccount();
            var phase = RenewalReminder.PhaseToShow(subscription?.EndsOn, DateTime.Today,
                SettingsService.LastReminderDate, SettingsService.LastReminderPhase);
            if (phase == null) { return; }
            SettingsService.LastReminderDate = RenewalReminder.DayKey(DateTime.Today);
            SettingsService.LastReminderPhase = phase;
            new RenewalReminderWindow(phase) { Owner = this }.Show();
        }

        private void ShowAccount()
        {
            var user = App.Auth?.IsLoggedIn == true ? App.Auth.CurrentUser : null;
            AccountCell.Visibility = user != null ? Visibility.Visible : Visibility.Collapsed;
            SignInBtn.Visibility = user == null && LoginPanel.Visibility != Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;
            if (user == null) { return; }
            LoginPanel.Visibility = Visibility.Collapsed;
            UserNameText.Text = string.IsNullOrWhiteSpace(user.DisplayName) ? user.Email ?? Loc.I.T.Nav.Account.DefaultUsername : user.DisplayName;
            TierText.Text = Loc.I.T.Nav.Tiers.Label(_tier);
            BalanceText.Text = ForgeService.Instance?.Balance is int b ? "🐉 " + b.ToString("N0", Loc.I.Culture) : "";
        }

        private void SignInBtn_Click(object sender, RoutedEventArgs e)
        {
            LoginPanel.Visibility = Visibility.Visible;
            LoginError.Visibility = Visibility.Collapsed;
            ShowAccount();
        }

        private void LoginCancelBtn_Click(object sender, RoutedEventArgs e)
        {
            _googleCts?.Cancel();
            LoginPanel.Visibility = Visibility.Collapsed;
            ShowAccount();
        }

        private async void SubmitBtn_Click(object sender, RoutedEventArgs e)
        {
            var login = Loc.I.T.Nav.Login;
            if (App.Auth == null) { ShowLoginError(login.ErrAuthUnavailable); return; }
            if (string.IsNullOrWhiteSpace(EmailBox.Text) || string.IsNullOrEmpty(PasswordBox.Password))
            {
                ShowLoginError(login.ErrEmptyFields);
                return;
            }
            SubmitBtn.IsEnabled = false;
            SubmitBtn.Content = login.Submitting;
            var error = await App.Auth.SignInWithPasswordAsync(EmailBox.Text.Trim(), PasswordBox.Password);
            SubmitBtn.IsEnabled = true;
            SubmitBtn.Content = login.Submit;
            if (error != null) { ShowLoginError(error); return; }
            PasswordBox.Clear();
            LoginPanel.Visibility = Visibility.Collapsed;
            ShowAccount();
        }

        private async void GoogleBtn_Click(object sender, RoutedEventArgs e)
        {
            if (App.Auth == null) { ShowLoginError(Loc.I.T.Nav.Login.ErrAuthUnavailable); return; }
            _googleCts = new CancellationTokenSource();
            GoogleBtn.Visibility = Visibility.Collapsed;
            GoogleWaitingPanel.Visibility = Visibility.Visible;
            LoginError.Visibility = Visibility.Collapsed;
            var error = await App.Auth.SignInWithGoogleAsync(_googleCts.Token);
            GoogleWaitingPanel.Visibility = Visibility.Collapsed;
            GoogleBtn.Visibility = Visibility.Visible;
            if (error != null) { ShowLoginError(error); return; }
            LoginPanel.Visibility = Visibility.Collapsed;
            ShowAccount();
        }

        private void GoogleCancelBtn_Click(object sender, RoutedEventArgs e) => _googleCts?.Cancel();

        private async void SignOutBtn_Click(object sender, RoutedEventArgs e)
        {
            if (App.Auth != null) { await App.Auth.SignOutAsync(); }
            ShowAccount();
        }

        private void ShowLoginError(string message)
        {
            LoginError.Text = message;
            LoginError.Visibility = Visibility.Visible;
        }

        // ── Langue ──

        private void LanguageBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_languageReady || LanguageBox.SelectedItem is not ComboBoxItem { Tag: string code }) { return; }
            var lang = Loc.Parse(code);
            if (lang == Loc.I.Current) { return; }
            if (_tabs.Values.Any(v => v is IVolatileEdit { HasUnsavedWork: true }))
            {
                var sw = Loc.I.T.Common.LanguageSwitch;
                if (MessageBox.Show(this, sw.UnsavedBody, sw.UnsavedTitle, MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                {
                    _languageReady = false;
                    LanguageBox.SelectedIndex = Loc.I.Current == Lang.En ? 1 : 0;
                    _languageReady = true;
                    return;
                }
            }
            Loc.I.SetLanguage(lang);

            // L'onglet ouvert se relocalise s'il sait le faire, sinon il est recréé ; les autres le seront à leur ouverture.
            var current = _currentTag;
            foreach (var tag in _tabs.Keys.ToList())
            {
                if (tag == current && _tabs[tag] is ILocalizable localizable) { localizable.RelocalizeUi(); }
                else { _tabs.Remove(tag); }
            }
            ApplyTexts();
        }

        // ── Barre de titre ──

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2) { ToggleMaximize(); }
            else { DragMove(); }
        }

        private void MinimizeBtn_Click(object sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;

        private void MaximizeBtn_Click(object sender, RoutedEventArgs e) => ToggleMaximize();

        private void CloseBtn_Click(object sender, RoutedEventArgs e) => Close();

        private void ToggleMaximize()
        {
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
            MaximizeBtn.ToolTip = WindowState == WindowState.Maximized ? Loc.I.T.Nav.Chrome.Restore : Loc.I.T.Nav.Chrome.Maximize;
        }
    }
}
