using System;
using System.Threading;

namespace Logiciel_Assistant_LOL.Services
{
    /// <summary>
    /// Surveille si une partie tourne (processus « League of Legends » présent) et en tire les
    /// sessions de jeu par <see cref="SessionTracker"/>. Les événements sont levés sur le
    /// contexte de celui qui a appelé <see cref="Start"/> (le thread UI).
    /// </summary>
    public static class GameWatcher
    {
        private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(3);

        private static SessionTracker _tracker = new();
        private static Timer? _timer;
        private static SynchronizationContext? _context;

        /// <summary>Dernier constat brut : une partie est en cours.</summary>
        public static bool GameInProgress { get; private set; }

        public static int SessionId => _tracker.SessionId;
        public static bool SessionActive => _tracker.IsActive;

        /// <summary>Début de session, avec son identifiant.</summary>
        public static event Action<int>? SessionStarted;
        public static event Action? SessionEnded;

        public static void Start()
        {
            if (_timer != null) { return; }
            _context = SynchronizationContext.Current;
            _timer = new Timer(_ => Observe(UpdateService.IsGameProcessRunning()), null, TimeSpan.Zero, PollInterval);
        }

        public static void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }

        /// <summary>Passe un constat au suivi de session et lève l'événement de la transition.</summary>
        internal static void Observe(bool gameRunning)
        {
            GameInProgress = gameRunning;
            var transition = _tracker.Observe(gameRunning);
            if (transition == SessionTransition.None) { return; }
            int sessionId = _tracker.SessionId;
            Action raise = transition == SessionTransition.Started
                ? () => SessionStarted?.Invoke(sessionId)
                : () => SessionEnded?.Invoke();
            if (_context != null) { _context.Post(_ => raise(), null); }
            else { raise(); }
        }

        internal static void ResetForTests()
        {
            Stop();
            _tracker = new SessionTracker();
            _context = null;
            GameInProgress = false;
            SessionStarted = null;
            SessionEnded = null;
        }
    }
}
