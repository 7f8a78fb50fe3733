using System;
using System.IO;

namespace Logiciel_Assistant_LOL.Services
{
    /// <summary>
    /// Surveille en partie game.cfg et PersistedSettings.json (même dossier) : une réécriture est comparée au
    /// contexte connu de la minimap (clé de calibration et divergences), pour recalculer la géométrie au besoin.
    /// </summary>
    public sealed class GameConfigWatch
    {
        private string? _path;
        private (DateTime? Config, DateTime? Persisted) _baseline;

        private GameConfigWatch(string? path) => _path = path;

        public static GameConfigWatch ForInstalledGame() => new(MinimapGeometryService.LocateGameConfig());

        /// <summary>Prend l'état actuel des deux fichiers comme référence.</summary>
        public void Prime()
        {
            _path ??= MinimapGeometryService.LocateGameConfig();
            if (_path != null) _baseline = Stamps(_path);
        }

        /// <summary>
        /// Fichiers inchangés → <c>Inchange</c> ; réécrits mais illisibles → <c>LectureRatee</c> (la référence
        /// est gardée : le tick suivant réessaie) ; sinon le contexte relu, égal ou non à <paramref name="knownSignature"/>.
        /// </summary>
        public (GameConfigChange Change, string Current) Poll(string? knownSignature, int width, int height)
        {
            if (_path == null) return (GameConfigChange.Inchange, knownSignature ?? "");
            var stamps = Stamps(_path);
            if (stamps == _baseline) return (GameConfigChange.Inchange, knownSignature ?? "");
            if (MinimapGeometryService.ReadGameConfigOnce(_path) is not { } lines
                || MinimapGeometryService.CalibrationKeyFromConfig(lines, width, height) is not string key)
                return (GameConfigChange.LectureRatee, knownSignature ?? "");
            _baseline = stamps;
            string current = MinimapGeometryService.Signature(key, MinimapGeometryService.ParseHudSettings(lines)!.Value,
                                                              MinimapGeometryService.ReadPersisted(_path).Hud);
            return (current == knownSignature ? GameConfigChange.MemeContexte : GameConfigChange.NouveauContexte, current);
        }

        /// <summary>
        /// Nouveau contexte déjà tranché par l'utilisateur (Confirmed/Rejected) : la géométrie est seulement
        /// recalculée ; nouveau contexte non tranché : recalculée et détection relancée ; sinon rien.
        /// </summary>
        public static GameConfigFollowAction Decide(GameConfigChange change, MinimapCalibration? existing)
        {
            if (change != GameConfigChange.NouveauContexte) return GameConfigFollowAction.Rien;
            return existing?.Status is "Confirmed" or "Rejected"
                ? GameConfigFollowAction.Recalculer
                : GameConfigFollowAction.RecalculerEtDetecter;
        }

        private static (DateTime?, DateTime?) Stamps(string path)
            => (MinimapGeometryService.GameConfigStamp(path),
                MinimapGeometryService.GameConfigStamp(PersistedSettingsService.PathFor(path)));
    }
}
