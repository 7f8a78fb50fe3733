/*
 * Drives Velopack updates in two phases. RunStartupUpdateAsync checks the feed, downloads with
 * lock retries and applies at once with a restart. It skips all of this when the app is not
 * installed or the game process is running. StartBackgroundChecks then arms a single one-shot
 * DispatcherTimer. Its ticks run BackgroundCheckAsync, which downloads a found version without
 * applying it and hands over to PromptWhenIdleAsync. That method waits until the player is idle,
 * asks once per version whether to restart, and applies on Yes. All state is static and shared
 * across these steps.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Threading;
using Logiciel_Assistant_LOL.I18n;
using Velopack;
using Velopack.Exceptions;
using Velopack.Sources;

namespace Logiciel_Assistant_LOL.Services
{
    /// <summary>Vérification des mises à jour via Velopack.</summary>
    public static class UpdateService
    {
        // Flux Velopack public.
        public const string FeedUrl = "https://updates.example/storage/v1/object/public/downloads/velopack";
        /// <summary>
        /// Only one timer exists at a time. Schedule stops the previous one before replacing it, so
        /// scheduling any step cancels the pending one.
        /// </summary>
        private static DispatcherTimer? _timer;

        // Vérification de fond (arrière-plan) :
        // Ready = téléchargé, version mémorisée.
        // _promptedVersion mémorise la version pour laquelle le message d'utilisateur a déjà
        // été affiché.
        private static UpdateManager? _readyManager;
        /// <summary>
        /// Non-null means a downloaded version is waiting for a restart. BackgroundCheckAsync then
        /// stops querying the feed and only reschedules itself.
        /// </summary>
        private static VelopackAsset? _readyAsset;
        /// <summary>
        /// Compared with the ready version so the restart question appears once per version. It is
        /// cleared only when a Yes arrives while the player is busy.
        /// </summary>
        private static string? _promptedVersion;
        /// <summary>
        /// Limits the deferral log line to one per busy stretch. It is shared by the background
        /// check and the prompt, and cleared whenever the player is found idle.
        /// </summary>
        private static bool _deferralLogged;
        /// <summary>
        /// Stays Normal unless SelectTimings runs during the startup check of an installed app.
        /// </summary>
        private static UpdateTimings _timings = UpdateTimings.Normal;

        // Remplacés par StartBackgroundChecks : état occupé et boîte Oui/Non.
        private static Func<bool> _isBusy = () => false;
        /// <summary>
        /// Until StartBackgroundChecks replaces them, the defaults report never busy and always
        /// answer No.
        /// </summary>
        private static Func<string, bool> _confirmRestart = _ => false;

        /// <summary>
        /// Returns null when the app is not a Velopack install or when creating the manager throws.
        /// </summary>
        public static string? GetInstalledVersion()
        {
            try
            {
                var mgr = new UpdateManager(new SimpleWebSource(FeedUrl));
                return mgr.IsInstalled ? mgr.CurrentVersion?.ToString() : null;
            }
            catch { return null; }
        }

        /// <summary>
        /// Canal (preview ou stable) de l'installation Velopack, ou null hors installation
        /// (dev source, portable). Sert au garde-fou du mode test (UpdatePolicy.FastModeAllowed).
        /// </summary>
        public static string? GetChannel()
        {
            try { return new ChannelProbe(new SimpleWebSource(FeedUrl)).InstalledChannel; }
            catch { return null; }
        }

        /// <summary>
        /// Vérification au démarrage, avec l'écran de démarrage visible. Renvoie le résultat
        /// dont dépendent la cadence suivante et la suite du démarrage (UpdateCheckOutcome).
        /// </summary>
        public static async Task<UpdateCheckOutcome> RunStartupUpdateAsync(Action<string, double?> report)
        {
            try
            {
                var mgr = new UpdateManager(new SimpleWebSource(FeedUrl));
                // An uninstalled run reports dev mode and returns NotInstalled, which
                // NextCheckDelay maps to no background checks at all.
                if (!mgr.IsInstalled)
                {
                    report(Loc.I.T.Nav.Splash.UpdateDevMode, null);
                    return UpdateCheckOutcome.NotInstalled;
                }

                const string step = "démarrage";
                UpdateLog.Write(step, $"version installée {mgr.CurrentVersion}, canal {GetChannel() ?? "?"}");
                // Timings are chosen before any outcome is returned, so StartBackgroundChecks
                // computes its first delay with them.
                SelectTimings();

                // A running game process blocks any download or install. GameRunning makes the
                // first background check come after BusyRecheck, 30 s with either timing set.
                if (!UpdatePolicy.ShouldInstallAtStartup(IsGameProcessRunning()))
                {
                    UpdateLog.Write(step, $"{UpdatePolicy.GameProcessName}.exe en cours — rien d'installé, reporté à la vérification de fond (après la partie)");
                    return UpdateCheckOutcome.GameRunning;
                }
                UpdateLog.Write(step, $"{UpdatePolicy.GameProcessName}.exe absent — vérification normale");

                report(Loc.I.T.Nav.Splash.UpdateChecking, null);
                var updates = await mgr.CheckForUpdatesAsync();
                // Velopack returns null when the feed has no newer version.
                if (updates == null)
                {
                    UpdateLog.Write(step, "vérification : à jour");
                    return UpdateCheckOutcome.UpToDate;
                }
                var version = updates.TargetFullRelease.Version;
                UpdateLog.Write(step, $"vérification : version trouvée {version}");

                // Progress starts at 0, then the callback repeats the same message with each
                // percentage Velopack reports.
                report(string.Format(Loc.I.T.Nav.Splash.UpdateDownloading, version), 0);
                await DownloadWithLockRetriesAsync(mgr, updates, step, p => report(string.Format(Loc.I.T.Nav.Splash.UpdateDownloading, version), p));
                UpdateLog.Write(step, $"téléchargement {version} : OK");

                report(Loc.I.T.Nav.Splash.UpdateInstalling, 100);
                UpdateLog.Write(step, $"installation {version} et redémarrage");
                // At startup the update is installed without asking the user, unlike the
                // background path, which waits for a Yes.
                mgr.ApplyUpdatesAndRestart(updates);
                return UpdateCheckOutcome.Ready;
            }
            catch (Exception ex) when (IsLockFailure(ex))
            {
                // Reached when the three download retries are exhausted, or when another step
                // throws the lock exception. The next check then waits LockFallback.
                LogLockBusy("démarrage", ex);
                return UpdateCheckOutcome.LockBusy;
            }
            catch (Exception ex)
            {
                // Any other failure is logged in full and yields Failed, which NextCheckDelay maps
                // to the periodic delay.
                UpdateLog.Write("démarrage", $"ÉCHEC — {ex}");
                return UpdateCheckOutcome.Failed;
            }
        }

        /// <summary>
        /// Lance les vérifications de fond. <paramref name="isBusy"/> = l'état occupé ;
        /// <paramref name="confirmRestart"/> = une boîte Oui/Non sur le thread UI.
        /// </summary>
        public static void StartBackgroundChecks(UpdateCheckOutcome startupOutcome, Func<bool> isBusy, Func<string, bool> confirmRestart)
        {
            // The callbacks are stored before anything is scheduled, so every later tick uses
            // them.
            _isBusy = isBusy;
            _confirmRestart = confirmRestart;
            // With Normal timings, UpToDate or Failed gives 6 h, LockBusy gives 5 min, GameRunning
            // gives 30 s, and NotInstalled gives null, so nothing is scheduled.
            var delay = UpdatePolicy.NextCheckDelay(startupOutcome, _timings);
            if (delay is { } premier)
            {
                UpdateLog.Write("arrière-plan", "prochaine vérification dans " + Describe(premier));
            }
            Schedule(delay, BackgroundCheckAsync);
        }

        private static void Schedule(TimeSpan? delay, Func<Task> step)
        {
            // Stopping first means a null delay also cancels any pending step, leaving no timer
            // running.
            _timer?.Stop();
            if (delay is not { } d)
            {
                return;
            }
            _timer = new DispatcherTimer { Interval = d };
            _timer.Tick += async (_, _) =>
            {
                // The timer fires once. Each step then reschedules itself or hands over to another
                // step.
                _timer!.Stop();
                await step();
            };
            _timer.Start();
        }

        private static async Task BackgroundCheckAsync()
        {
            // With a version already downloaded, the feed is not queried again and the loop only
            // waits for the next periodic tick.
            if (_readyAsset != null)
            {
                // Une version est déjà prête (téléchargée) : ne pas relancer de vérification.
                Schedule(_timings.Periodic, BackgroundCheckAsync);
                return;
            }
            // While busy, the check is retried every BusyRecheck and logged only on the first
            // deferral.
            if (_isBusy())
            {
                if (!_deferralLogged)
                {
                    UpdateLog.Write("arrière-plan", "partie en cours — vérification reportée à la fin de la partie");
                }
                _deferralLogged = true;
                Schedule(_timings.BusyRecheck, BackgroundCheckAsync);
                return;
            }
            _deferralLogged = false;

            var outcome = await CheckAndDownloadInBackgroundAsync();
            // On Ready, the periodic loop gives way to the prompt path, which schedules its own
            // next step.
            if (outcome == UpdateCheckOutcome.Ready)
            {
                await PromptWhenIdleAsync();
                return;
            }
            var delay = UpdatePolicy.NextCheckDelay(outcome, _timings);
            if (delay is { } prochain)
            {
                UpdateLog.Write("arrière-plan", "prochaine vérification dans " + Describe(prochain));
            }
            Schedule(delay, BackgroundCheckAsync);
        }

        /// <summary>
        /// Each check creates a fresh manager. On success, that manager and the target release are
        /// kept so the later install uses the same pair.
        /// </summary>
        private static async Task<UpdateCheckOutcome> CheckAndDownloadInBackgroundAsync()
        {
            try
            {
                var mgr = new UpdateManager(new SimpleWebSource(FeedUrl));
                if (!mgr.IsInstalled)
                {
                    return UpdateCheckOutcome.NotInstalled;
                }

                const string step = "arrière-plan";
                UpdateLog.Write(step, $"version installée {mgr.CurrentVersion}");

                var updates = await mgr.CheckForUpdatesAsync();
                if (updates == null)
                {
                    UpdateLog.Write(step, "vérification : à jour");
                    return UpdateCheckOutcome.UpToDate;
                }
                var version = updates.TargetFullRelease.Version;
                UpdateLog.Write(step, $"vérification : version trouvée {version}");

                // No progress is reported here. Lock failures are retried three times at 2 s
                // before surfacing as LockBusy.
                await DownloadWithLockRetriesAsync(mgr, updates, step, null);
                UpdateLog.Write(step, $"téléchargement {version} : OK — en attente de redémarrage");

                _readyManager = mgr;
                _readyAsset = updates.TargetFullRelease;
                return UpdateCheckOutcome.Ready;
            }
            catch (Exception ex) when (IsLockFailure(ex))
            {
                LogLockBusy("arrière-plan", ex);
                return UpdateCheckOutcome.LockBusy;
            }
            catch (Exception ex)
            {
                UpdateLog.Write("arrière-plan", $"ÉCHEC — {ex}");
                return UpdateCheckOutcome.Failed;
            }
        }

        private static Task PromptWhenIdleAsync()
        {
            // With nothing ready there is nothing to ask, and no further step is scheduled.
            var asset = _readyAsset;
            var mgr = _readyManager;
            if (asset is null || mgr is null)
            {
                return Task.CompletedTask;
            }
            var version = asset.Version.ToString();

            // While busy, the prompt itself is re-queued every BusyRecheck instead of returning to
            // the periodic check.
            var busy = _isBusy();
            if (busy)
            {
                if (!_deferralLogged)
                {
                    UpdateLog.Write("message", version + " prête — partie en cours, message différé à la fin de la partie");
                }
                _deferralLogged = true;
                Schedule(_timings.BusyRecheck, PromptWhenIdleAsync);
                return Task.CompletedTask;
            }
            _deferralLogged = false;

            // Busy is already false here, so this only filters a version that was already shown.
            // No further step is scheduled in that case.
            if (!UpdatePolicy.ShouldPromptRestart(version, _promptedVersion, busy))
            {
                return Task.CompletedTask; // déjà affiché pour cette version
            }
            _promptedVersion = version;
            UpdateLog.Write("message", version + " prête — message affiché");

            // Runs the caller-supplied Yes/No dialog. DispatcherTimer ticks run on the dispatcher
            // thread that created the timer.
            var redemarrer = _confirmRestart(version);
            UpdateLog.Write("message", redemarrer ? "réponse : Oui (redémarrer maintenant)" : "réponse : Non (plus tard)");
            // On No, the version stays marked as prompted. Later periodic ticks find _readyAsset
            // set, so they neither download nor ask again.
            if (!redemarrer)
            {
                UpdateLog.Write("message", "plus tard — " + version + " sera installée au prochain lancement");
                Schedule(_timings.Periodic, BackgroundCheckAsync);
                return Task.CompletedTask;
            }
            // Clearing _promptedVersion lets the same version be asked about again once the player
            // is idle.
            if (_isBusy()) // le joueur peut commencer une partie pendant la boîte : re-vérifier
            {
                UpdateLog.Write("message", $"redémarrage accepté mais partie commencée entre-temps — message reposé après la partie");
                _promptedVersion = null;
                Schedule(_timings.BusyRecheck, PromptWhenIdleAsync);
                return Task.CompletedTask;
            }

            try
            {
                UpdateLog.Write("message", "installation " + version + " et redémarrage");
                // Applies the release downloaded earlier by this same manager instance.
                mgr.ApplyUpdatesAndRestart(asset);
            }
            catch (Exception ex)
            {
                UpdateLog.Write("message", $"ÉCHEC de l'installation — {ex}");
                // On failure, control returns to the periodic loop.
                Schedule(_timings.Periodic, BackgroundCheckAsync);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Téléchargement avec les paliers de retour au calme sur le verrou occupé.
        /// </summary>
        private static Task DownloadWithLockRetriesAsync(UpdateManager mgr, UpdateInfo updates, string step, Action<int>? progress) =>
            UpdatePolicy.RetryOnLockAsync(
                async () =>
                {
                    // The true result only satisfies the generic RetryOnLockAsync signature and is
                    // discarded.
                    await mgr.DownloadUpdatesAsync(updates, progress);
                    return true;
                },
                IsLockFailure,
                Task.Delay,
                (essai, attente, ex) => UpdateLog.Write(
                    step,
                    $"verrou occupé, essai {essai}/{UpdatePolicy.LockRetryDelays.Length} dans {Describe(attente)} — {ex.Message}"));

        /// <summary>
        /// Only Velopack's lock-acquisition failure counts. Every other exception fails at once
        /// with no retry.
        /// </summary>
        private static bool IsLockFailure(Exception ex) => ex is AcquireLockFailedException;

        /// <summary>
        /// Velopack.App.Run() applique en silence une version téléchargée au premier démarrage
        /// suivant (auto-apply) : refusé pour ce démarrage si League
        /// tourne déjà, le passage suivant reprend l'application.
        /// </summary>
        public static bool AutoApplyAllowedAtLaunch()
        {
            // Same rule as the startup check: a running game process forbids applying, and the
            // refusal is logged under the launch step.
            var permis = UpdatePolicy.ShouldInstallAtStartup(IsGameProcessRunning());
            if (!permis)
            {
                UpdateLog.Write("lancement", $"{UpdatePolicy.GameProcessName}.exe en cours — auto-apply Velopack désactivé (une version déjà téléchargée ne sera pas installée maintenant)");
            }
            return permis;
        }

        public static bool IsGameProcessRunning()
        {
            try
            {
                // Every returned Process is disposed because only the count is needed. Any
                // exception counts as not running.
                var processes = Process.GetProcessesByName(UpdatePolicy.GameProcessName);
                foreach (var p in processes)
                {
                    p.Dispose();
                }
                return processes.Length > 0;
            }
            catch
            {
                return false;
            }
        }

        private static void SelectTimings()
        {
            var demande = Environment.GetEnvironmentVariable(UpdatePolicy.FastModeEnvVar);
            var canal = GetChannel();
            // The debugBuild argument is always false here, so only the preview channel with the
            // variable set to 1 selects Fast.
            _timings = UpdatePolicy.FastModeAllowed(false, canal, demande)
                ? UpdateTimings.Fast
                : UpdateTimings.Normal;
            if (_timings == UpdateTimings.Fast)
            {
                UpdateLog.Write("démarrage", $"MODE TEST ({UpdatePolicy.FastModeEnvVar}=1) : vérification toutes les {Describe(_timings.Periodic)}, revérification après verrou à {Describe(_timings.LockFallback)}");
            }
            else if (demande == "1")
            {
                // Logged only when the variable asked for fast mode but was refused.
                UpdateLog.Write("démarrage", $"{UpdatePolicy.FastModeEnvVar}=1 ignoré sur le canal {canal ?? "?"} (stable)");
            }
        }

        private static void LogLockBusy(string step, Exception ex)
        {
            UpdateLog.Write(
                step,
                $"verrou toujours occupé après {UpdatePolicy.LockRetryDelays.Length} essais, " +
                $"nouvelle vérification dans {Describe(_timings.LockFallback)} — {ex.Message}");
        }

        private static string Describe(TimeSpan d)
        {
            // Values are rounded: 6 h, 5 min and 30 s print as "6 h", "5 min" and "30 s", while
            // 100 s prints as "2 min".
            if (d.TotalHours >= 1) return $"{d.TotalHours:0} h";
            if (d.TotalMinutes >= 1) return $"{d.TotalMinutes:0} min";
            return $"{d.TotalSeconds:0} s";
        }

        /// <summary>
        /// Sous-classe sans effet de bord qui expose le canal protégé d'UpdateManager
        /// quand l'application est installée.
        /// </summary>
        private sealed class ChannelProbe(IUpdateSource source) : UpdateManager(source)
        {
            /// <summary>
            /// Channel is read only for an installed app. Otherwise the probe returns null, which
            /// GetChannel passes on.
            /// </summary>
            public string? InstalledChannel => IsInstalled ? Channel : null;
        }
    }
}
