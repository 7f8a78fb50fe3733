using System;

namespace Logiciel_Assistant_LOL.Services
{
    /// <summary>
    /// Lien entre l'onglet de réglages, App et l'overlay ouvert pour la partie en cours : état
    /// ouvert/fermé, commandes envoyées à l'overlay, bandeau runes repris par l'overlay.
    /// Les événements peuvent être levés depuis n'importe quel thread.
    /// </summary>
    public static class OverlaySessionService
    {
        public static bool OverlayOpen { get; private set; }

        public static event Action? OverlayOpenChanged;
        public static event Action? RestoreHiddenBlocksRequested;
        public static event Action? RecalibrateMinimapRequested;
        public static event Action? AdjustMinimapTimersRequested;

        /// <summary>L'overlay a affiché l'avertissement runes de ce résultat.</summary>
        public static event Action<RunePageResult>? RunePageNoticeShown;

        public static void SetOverlayOpen(bool open)
        {
            if (OverlayOpen == open) { return; }
            OverlayOpen = open;
            OverlayOpenChanged?.Invoke();
        }

        public static void RequestRestoreHiddenBlocks() => RestoreHiddenBlocksRequested?.Invoke();
        public static void RequestRecalibrateMinimap() => RecalibrateMinimapRequested?.Invoke();
        public static void RequestAdjustMinimapTimers() => AdjustMinimapTimersRequested?.Invoke();

        public static void ReportRunePageNoticeShown(RunePageResult result) => RunePageNoticeShown?.Invoke(result);
    }
}
