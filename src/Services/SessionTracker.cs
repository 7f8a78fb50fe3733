namespace Logiciel_Assistant_LOL.Services;

/// <summary>
/// Logique pure de suivi de session de jeu (sans infrastructure).
///
/// Démarrage : au premier constat de jeu en cours.
/// Fin : confirmée après missThreshold constats d'absence consécutifs.
/// </summary>
public class SessionTracker
{
    public const int DefaultMissThreshold = 3;

    private readonly int _missThreshold;
    private bool _active;
    private int _missStreak;

    public SessionTracker(int missThreshold = DefaultMissThreshold)
    {
        _missThreshold = missThreshold < 1 ? 1 : missThreshold;
    }

    public int MissThreshold => _missThreshold;

    /// <summary>Identifiant de session, incrémenté à chaque démarrage.</summary>
    public int SessionId { get; private set; }

    /// <summary>Vrai tant qu'une session est en cours (post-démarrage, pré-fin).</summary>
    public bool IsActive => _active;

    /// <summary>Observe l'état brut du jeu et renvoie la transition éventuelle.</summary>
    public SessionTransition Observe(bool gameRunning)
    {
        if (gameRunning)
        {
            _missStreak = 0;
            if (_active)
                return SessionTransition.None;
            _active = true;
            SessionId++;
            return SessionTransition.Started;
        }

        if (!_active)
            return SessionTransition.None;

        _missStreak++;
        if (_missStreak < _missThreshold)
            return SessionTransition.None;

        _active = false;
        _missStreak = 0;
        return SessionTransition.Ended;
    }
}
