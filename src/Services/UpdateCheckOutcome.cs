namespace Logiciel_Assistant_LOL.Services
{
    /// <summary>Le verdict d'une vérification de mise à jour.</summary>
    public enum UpdateCheckOutcome
    {
        /// <summary>L'application n'est pas installée par Velopack : rien n'est à vérifier.</summary>
        NotInstalled,
        /// <summary>Le feed ne propose rien de plus récent que la version courante.</summary>
        UpToDate,
        /// <summary>Une mise à jour a été récupérée ; le relancement s'impose.</summary>
        Ready,
        /// <summary>Le verrou de mise à jour est déjà pris.</summary>
        LockBusy,
        /// <summary>Erreur réseau/manifeste/signature — détail dans le journal.</summary>
        Failed,
        /// <summary>Un client tourne : vérification différée.</summary>
        GameRunning,
    }
}
