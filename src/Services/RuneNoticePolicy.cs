using System;

namespace Logiciel_Assistant_LOL.Services
{
    /// <summary>
    /// Règles du bandeau runes affiché par App : quand le montrer, le fermer, proposer le choix
    /// d'une page, et quand l'overlay a pris le relais.
    /// </summary>
    public static class RuneNoticePolicy
    {
        /// <summary>
        /// Close : rien à signaler (succès, rien à appliquer, pas de résultat, ou résultat de plus de
        /// <see cref="RunePageService.NoticeMaxAge"/>). None : l'utilisateur a écarté un résultat
        /// depuis moins de NoticeMaxAge — les nouvelles tentatives du même champ select (toutes les
        /// 2 s tant que le résultat n'est pas final) ne le font pas revenir. Show sinon.
        /// </summary>
        public static RuneNoticeAction Decide(RunePageResult? last, DateTime? dismissedAt, DateTime now)
        {
            if (last is not { } r) { return RuneNoticeAction.Close; }
            if (RunePageService.NoticeFor(r, r.Champion, now) == null) { return RuneNoticeAction.Close; }
            if (dismissedAt is { } d && r.At >= d && r.At - d <= RunePageService.NoticeMaxAge)
            {
                return RuneNoticeAction.None;
            }
            return RuneNoticeAction.Show;
        }

        /// <summary>Les résultats dont le texte demande de choisir la page à réécrire.</summary>
        public static bool OffersPageChoice(RunePageOutcome outcome)
            => outcome is RunePageOutcome.NoSlotAvailable or RunePageOutcome.DesignatedPageUnavailable;

        /// <summary>L'overlay affiche le résultat que montre le bandeau.</summary>
        public static bool OverlayTookOver(RunePageResult shown, RunePageResult? current)
            => current == shown;
    }
}
