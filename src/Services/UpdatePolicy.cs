using System;
using System.Threading.Tasks;

namespace Logiciel_Assistant_LOL.Services
{
    /// <summary>
    /// Cadence des vérifications de mise à jour.
    /// </summary>
    public sealed record UpdateTimings(TimeSpan Periodic, TimeSpan LockFallback, TimeSpan BusyRecheck)
    {
        /// <summary>Production : toutes les 6 h.</summary>
        public static readonly UpdateTimings Normal = new(
            Periodic: TimeSpan.FromHours(6),
            LockFallback: TimeSpan.FromMinutes(5),
            BusyRecheck: TimeSpan.FromSeconds(30));

        /// <summary>
        /// Mode test, seulement sur un build DEBUG ou sur le canal preview, avec la variable
        /// WYRMFORGE_UPDATE_FAST=1 : vérifications toutes les 2 min. Sur un build de production
        /// ou sur le canal stable, la variable est ignorée et Fast ne peut pas être produit.
        /// </summary>
        public static readonly UpdateTimings Fast = new(
            Periodic: TimeSpan.FromMinutes(2),
            LockFallback: TimeSpan.FromSeconds(30),
            BusyRecheck: TimeSpan.FromSeconds(30));
    }

    /// <summary>
    /// Décisions pures des mises à jour : activation des cadences, délai retour au calme,
    /// occupé, message différé. Sans Velopack ni WPF, pour pouvoir les tester.
    /// </summary>
    public static class UpdatePolicy
    {
        public const string GameProcessName = "League of Legends";
        public const string FastModeEnvVar = "WYRMFORGE_UPDATE_FAST";

        /// <summary>Active le mode test. Jamais sur production ou sur le canal stable.</summary>
        public static bool FastModeAllowed(bool debugBuild, string? channel, string? envValue) =>
            envValue == "1" && (debugBuild || channel == "preview");

        /// <summary>
        /// Un <c>League of Legends.exe</c> en cours empêche Velopack d'écrire dans le dossier :
        /// rien n'est téléchargé ni installé maintenant, l'auto-apply est interdit, la
        /// version déjà téléchargée attend la vérification de fond, après la partie.
        /// </summary>
        public static bool ShouldInstallAtStartup(bool gameProcessRunning) => !gameProcessRunning;

        /// <summary>
        /// Quand relancer une vérification selon le résultat. Null = pas de relance prévue
        /// (NotInstalled).
        /// </summary>
        public static TimeSpan? NextCheckDelay(UpdateCheckOutcome outcome, UpdateTimings? timings = null)
        {
            var t = timings ?? UpdateTimings.Normal;
            return outcome switch
            {
                UpdateCheckOutcome.NotInstalled => null,
                UpdateCheckOutcome.LockBusy => t.LockFallback,
                UpdateCheckOutcome.GameRunning => t.BusyRecheck,
                _ => t.Periodic,
            };
        }

        /// <summary>
        /// « Occupé » : en sélection des champions ou en partie en cours.
        /// </summary>
        public static bool IsBusy(bool gameInProgress, bool inChampSelect) => gameInProgress || inChampSelect;

        /// <summary>
        /// Le message Oui/Non "redémarrer maintenant" s'affiche seulement si la version prête est
        /// une version pour laquelle le message n'a pas déjà été affiché et si personne n'est
        /// occupé. Sinon, retour à la vérification périodique.
        /// </summary>
        /// <param name="readyVersion">Version prête, au format string ; null si rien n'est prêt.</param>
        /// <param name="promptedVersion">Dernière version pour laquelle le message a été affiché.</param>
        public static bool ShouldPromptRestart(string? readyVersion, string? promptedVersion, bool busy) =>
            readyVersion != null && readyVersion != promptedVersion && !busy;

        /// <summary>
        /// Paliers de retour au calme pour le verrou Velopack : trois essais, 2 s, puis 2 s,
        /// puis 2 s.
        /// Renvoie le résultat de l'opération au premier essai qui passe ;
        /// après le dernier palier, relève l'exception de ce dernier essai (repli périodique).
        /// </summary>
        public static readonly TimeSpan[] LockRetryDelays =
        {
            TimeSpan.FromSeconds(2),
            TimeSpan.FromSeconds(2),
            TimeSpan.FromSeconds(2),
        };

        public static async Task<T> RetryOnLockAsync<T>(
            Func<Task<T>> operation,
            Func<Exception, bool> isLockFailure,
            Func<TimeSpan, Task> delay,
            Action<int, TimeSpan, Exception>? onRetry = null)
        {
            var essai = 0;
            while (true)
            {
                try
                {
                    return await operation();
                }
                catch (Exception ex) when (essai < LockRetryDelays.Length && isLockFailure(ex))
                {
                    onRetry?.Invoke(essai + 1, LockRetryDelays[essai], ex);
                    await delay(LockRetryDelays[essai]);
                }
                essai++;
            }
        }
    }
}
