using System;
using System.Linq;
using System.Windows;
using System.IO;
using Velopack;
using Logiciel_Assistant_LOL.Services;
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Views;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Windows.Threading;

namespace Logiciel_Assistant_LOL
{
    /// <summary>
    /// Application WPF : démarrage (splash, mises à jour, chargement des
    /// services), détection du champ select, export des builds et
    /// application des pages de runes.
    /// </summary>
    public partial class App : Application
    {
        private System.Windows.Threading.DispatcherTimer? _champSelectDetector;

        // Rythme de détection du champ select : lent hors sélection,
        // rapide pendant.
        private static readonly TimeSpan IdlePollInterval = TimeSpan.FromSeconds(5);
        private static readonly TimeSpan ChampSelectPollInterval = TimeSpan.FromSeconds(2);

        // Vrai tant que la dernière détection a vu un champ select actif.
        private bool _wasInChampSelect;

        private Views.ChampionSelectAdvisor? _champSelectAdvisor;
        private int _exportedChampionId;
        private int _runesChampionId;
        private RuneNoticeWindow? _runeNotice;
        private Views.Overlay? _overlay;

        // État du bandeau runes : le résultat qu'il montre, et l'horodatage
        // du résultat écarté par l'utilisateur.
        private RunePageResult? _runeNoticeResult;
        private DateTime? _runeNoticeDismissedAt;

        [DllImport("user32.dll")]
        private static extern uint GetDpiForSystem();

        protected override async void OnStartup(StartupEventArgs e)
        {
            AppDomain.CurrentDomain.UnhandledException += (s, args) => DumpCrash("AppDomain.UnhandledException", args.ExceptionObject as Exception);
            DispatcherUnhandledException += (s, args) => { DumpCrash("Dispatcher.UnhandledException", args.Exception); args.Handled = true; };
            TaskScheduler.UnobservedTaskException += (s, args) => { DumpCrash("Task.UnobservedTaskException", args.Exception); args.SetObserved(); };

            base.OnStartup(e);

            // --- ÉTAPE 1 : AFFICHAGE SPLASH SCREEN ---
            // Chargement de la config et migration des calibrations minimap
            // selon l'échelle DPI du système, avant tout affichage.
            SettingsService.Load();
            SettingsService.MigrateMinimapCalibrations(SystemDpiScale());
            Loc.I.InitFromSettings(); // langue avant tout texte visible
            var splash = new SplashWindow();
            splash.SetVersion(UpdateService.GetInstalledVersion());
            if (AppConfig.ShouldWarnAboutPreview)
            {
                splash.SetChannelNotice(string.Format(Loc.I.T.Nav.Splash.PreviewChannelNotice, AppConfig.PreviewDays));
            }
            splash.Show();

            // --- ÉTAPE 2 : VÉRIFICATION MISE À JOUR + CHARGEMENT ---
            try
            {
            var updateOutcome = await UpdateService.RunStartupUpdateAsync(splash.Report);

            UpdateService.StartBackgroundChecks(updateOutcome, () =>
                UpdatePolicy.IsBusy(GameWatcher.GameInProgress || UpdateService.IsGameProcessRunning(), _wasInChampSelect), ConfirmUpdateRestart);
            splash.Report(Loc.I.T.Nav.Splash.LoadingApp);

            FeatureFlagService.Load();
            ConnectBackend();

            ChampionService.LoadAsync();
            _ = DDragonItemService.LoadItemsAsync();

            // Builds précalculés.
            ItemBuildService.EnsureLoaded();

            // Sentiers de jungle.
            JunglePathService.EnsureLoaded();

            // Listes de tâches, lues par l'onglet et par le panneau de l'overlay.
            TodoService.Load();

            StatsConfigService.Load();

            // Nettoyage des jeux d'objets exportés, au démarrage et à chaque fin de partie.
            ItemSetExportService.CleanUp();
            GameWatcher.SessionEnded += () => ItemSetExportService.CleanUp();

            // Overlay en jeu : ouvert à chaque début de session de partie (drapeau overlay_enabled), fermé à sa fin.
            GameWatcher.SessionStarted += _ =>
            {
                if (_overlay != null || !FeatureFlagService.IsEnabled("overlay_enabled")) { return; }
                try { _overlay = new Views.Overlay(); _overlay.Show(); }
                catch (Exception ex) { _overlay = null; LogError("App.Overlay", ex); }
            };
            GameWatcher.SessionEnded += () => { _overlay?.Close(); _overlay = null; };

            OverlaySessionService.RunePageNoticeShown += OnOverlayRunePageNoticeShown;

            StartChampSelectDetection();

            GameWatcher.Start();
            }
            catch (Exception ex)
            {
                DumpCrash("OnStartup", ex);
            }

            // --- ÉTAPE 3 : OUVERTURE FENÊTRE PRINCIPALE ---
            // Le splash est fermé dans tous les cas.
            try
            {
                var accueil = new Logiciel_Assistant_LOL.Views.Accueil();
                MainWindow = accueil;
                ShutdownMode = ShutdownMode.OnMainWindowClose;
                accueil.Show();
            }
            finally
            {
                splash.Close();
            }
        }

        /// <summary>Le compte Wyrm Forge (connexion au backend), créé au démarrage.</summary>
        internal static SupabaseAuthService? Auth { get; private set; }

        /// <summary>
        /// Crée le service de connexion et les services du backend qui en dépendent, puis relance
        /// les synchronisations à chaque connexion / déconnexion (et pour une session restaurée).
        /// </summary>
        private static void ConnectBackend()
        {
            var url = AppConfig.SupabaseUrl;
            var key = AppConfig.SupabaseAnonKey;
            var auth = new SupabaseAuthService(url, key);
            Auth = auth;
            FeatureFlagService.ConfigureAuth(auth);
            JungleWorkshopService.ConfigureAuth(auth);
            WorkshopService.ConfigureAuth(auth);
            _ = new WyrmBackendService(url, key, auth);
            _ = new ForgeService(url, key, auth);
            _ = new ScenarioService(url, key, auth);
            ItemBuildService.SyncService = new ItemBuildSyncService(url, key, auth);
            JunglePathService.SyncService = new JunglePathSyncService(url, key, auth);
            FeatureFlagService.FlagsChanged += () => JunglePathService.SyncService?.OnFlagsChanged();
            auth.SessionChanged += OnSessionChanged;
            if (auth.IsLoggedIn) { OnSessionChanged(); }
        }

        private static void OnSessionChanged()
        {
            _ = ItemBuildService.SyncService?.SyncOnLoginAsync();
            _ = JunglePathService.SyncService?.SyncOnLoginAsync();
            ForgeService.Instance?.RaiseSessionChanged();
            _ = ForgeService.Instance?.RefreshBalanceAsync();
            _ = FeatureFlagService.RefreshAsync();
        }

        private static double SystemDpiScale()
        {
            try
            {
                uint dpi = GetDpiForSystem();
                return dpi > 0 ? dpi / 96d : 1d;
            }
            catch
            {
                return 1d;
            }
        }

        /// <summary>Ajoute l'erreur au crash.log et renvoie son chemin (null en cas d'échec).</summary>
        internal static string? LogError(string source, Exception? ex)
        {
            try
            {
                var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SyvaRex");
                Directory.CreateDirectory(dir);
                var path = Path.Combine(dir, "crash.log");
                var entry = $"==== {DateTime.Now:O} ====\n[{source}]\n{ex}\n\n";
                File.AppendAllText(path, entry);
                return path;
            }
            catch
            {
                return null;
            }
        }

        private bool ConfirmUpdateRestart(string version)
        {
            var owner = MainWindow != null && MainWindow.IsVisible ? MainWindow : null;
            var body = string.Format(Loc.I.T.Nav.Update.ReadyBody, version);
            var title = Loc.I.T.Nav.Update.ReadyTitle;
            var result = owner == null
                ? MessageBox.Show(body, title, MessageBoxButton.YesNo, MessageBoxImage.Information)
                : MessageBox.Show(owner, body, title, MessageBoxButton.YesNo, MessageBoxImage.Information);
            return result == MessageBoxResult.Yes;
        }

        private static void DumpCrash(string source, Exception? ex)
        {
            var path = LogError(source, ex);
            try
            {
                MessageBox.Show(string.Format(Loc.I.T.Nav.Crash.Body, path, ex?.Message), Loc.I.T.Nav.Crash.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch { }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            GameWatcher.Stop();
            try
            {
                ItemSetExportService.CleanUp();
            }
            catch { }
            base.OnExit(e);
        }

        private async Task SyncBuildsOnChampSelectAsync()
        {
            try
            {
                var sync = ItemBuildService.SyncService;
                if (sync == null) { return; }
                if (!await sync.SyncOnChampSelectAsync()) { return; }

                // Builds changés : les runes peuvent devoir être réappliquées.
                if (RunePageService.ShouldRearmAfterSync(RunePageService.LastResult?.Outcome))
                {
                    _runesChampionId = 0;
                }
            }
            catch (Exception ex)
            {
                LogError("App.SyncBuildsOnChampSelectAsync", ex);
            }
        }

        private void StartChampSelectDetection()
        {
            _champSelectDetector = new DispatcherTimer { Interval = IdlePollInterval };
            _champSelectDetector.Tick += async (s, e) =>
            {
                var session = await LcuService.GetChampSelectSessionAsync();
                bool inChampSelect = session != null && session.IsActive;
                SetPollInterval(inChampSelect ? ChampSelectPollInterval : IdlePollInterval);

                // Entrée en champ select : synchro des builds ; sortie : revérification des pages.
                bool entering = inChampSelect && !_wasInChampSelect;
                if (entering)
                {
                    _runeNoticeDismissedAt = null;
                    _ = SyncBuildsOnChampSelectAsync();
                }
                if (!inChampSelect && _wasInChampSelect)
                {
                    RunePageService.RecheckPagesAfterChampSelectAsync();
                }
                _wasInChampSelect = inChampSelect;

                if (inChampSelect)
                {
                    if (FeatureFlagService.IsEnabled("champ_select_advisor_enabled"))
                    {
                        // Une seule fenêtre, montrée à l'entrée en champ select : fermée par ✕, elle le reste.
                        if (entering && (_champSelectAdvisor == null || !_champSelectAdvisor.IsVisible))
                        {
                            if (_champSelectAdvisor == null)
                            {
                                _champSelectAdvisor = new Views.ChampionSelectAdvisor();
                                _champSelectAdvisor.Closed += (_, _) => _champSelectAdvisor = null;
                            }
                            _champSelectAdvisor.Show();
                        }
                    }
                    else
                    {
                        _champSelectAdvisor?.Hide();
                    }
                    ExportItemSetsForLocalPick(session!);
                }
                else
                {
                    _champSelectAdvisor?.Hide();
                    _exportedChampionId = 0;
                    _runesChampionId = 0;
                }
            };
            _champSelectDetector.Start();
        }

        private void SetPollInterval(TimeSpan interval)
        {
            if (_champSelectDetector == null) { return; }
            if (_champSelectDetector.Interval == interval) { return; }
            _champSelectDetector.Interval = interval;
        }

        private void ExportItemSetsForLocalPick(ChampSelectSession session)
        {
            try
            {
                var pick = session.MyTeam.FirstOrDefault(p => p.IsLocalPlayer);
                if (pick == null || pick.ChampionId == 0) { return; }

                var champion = string.IsNullOrEmpty(pick.ChampionKey) ? pick.ChampionName : pick.ChampionKey;
                if (string.IsNullOrWhiteSpace(champion)) { return; }

                if (pick.ChampionId != _exportedChampionId && ItemSetExportService.ExportActiveBuilds(champion) > 0)
                {
                    _exportedChampionId = pick.ChampionId;
                }

                if (pick.ChampionId != _runesChampionId)
                {
                    _ = ApplyRunesForPickAsync(pick.ChampionId, champion);
                }
            }
            catch (Exception ex)
            {
                LogError("App.ExportItemSetsForLocalPick", ex);
            }
        }

        private async Task ApplyRunesForPickAsync(int championId, string champion)
        {
            var outcome = await RunePageService.ApplyForChampionAsync(champion);
            if (RunePageService.IsFinal(outcome))
            {
                // Ne marque le champion comme traité que si le dernier résultat le concerne.
                if (RunePageService.LastResult?.Champion == champion)
                {
                    _runesChampionId = championId;
                }
            }
            Dispatcher.InvokeAsync(UpdateRuneNotice);
        }

        private void UpdateRuneNotice()
        {
            var last = RunePageService.LastResult;
            var action = RuneNoticePolicy.Decide(last, _runeNoticeDismissedAt, DateTime.Now);
            if (action == RuneNoticeAction.Close)
            {
                CloseRuneNotice(false);
                return;
            }
            if (action != RuneNoticeAction.Show || !last.HasValue) { return; }

            var result = last.Value;
            var text = RunePageService.NoticeText(result.Outcome, Loc.I.T.Overlay.Runes);
            if (text == null) { return; }

            if (_runeNotice == null)
            {
                _runeNotice = new RuneNoticeWindow();
                _runeNotice.Dismissed += () => CloseRuneNotice(true);
                _runeNotice.ChoosePageRequested += OpenRunePageSetting;
            }
            _runeNoticeResult = result;
            _runeNotice.ShowNotice(text, RuneNoticePolicy.OffersPageChoice(result.Outcome));
        }

        private void CloseRuneNotice(bool dismiss)
        {
            if (dismiss && _runeNoticeResult.HasValue)
            {
                _runeNoticeDismissedAt = _runeNoticeResult.Value.At;
            }
            _runeNotice?.Hide();
        }

        private void OnOverlayRunePageNoticeShown(RunePageResult shown)
        {
            Dispatcher.InvokeAsync(() =>
            {
                // L'overlay affiche déjà ce résultat : le bandeau se retire.
                if (RuneNoticePolicy.OverlayTookOver(shown, _runeNoticeResult))
                {
                    CloseRuneNotice(true);
                }
            });
        }

        private void OpenRunePageSetting()
        {
            if (MainWindow is not Views.Accueil accueil) { return; }
            if (!accueil.IsVisible) { accueil.Show(); }
            if (accueil.WindowState == WindowState.Minimized) { accueil.WindowState = WindowState.Normal; }
            accueil.Activate();
            accueil.ShowRunePageRewriteSetting();
        }
    }
}
