using System;

namespace Logiciel_Assistant_LOL.Services;

public static partial class MinimapGeometryService
{
    /// <summary>
    /// Géométrie de la mini-carte pour une zone de jeu de <paramref name="screenWidth"/> × <paramref name="screenHeight"/>
    /// DIP posée en (<paramref name="left"/>, <paramref name="top"/>) : game.cfg et PersistedSettings.json, la mesure
    /// confirmée du contexte, sinon la loi de taille. <see cref="MinimapGeometry.Unknown"/> quand rien n'est sûr.
    /// </summary>
    public static MinimapGeometry Resolve(double left, double top, double screenWidth, double screenHeight, double dpiScale)
    {
        try
        {
            GameConfigRead lecture = ReadGameConfig();
            if (lecture.Lines is null)
            {
                // game.cfg illisible : seule une mesure confirmée sous la clé de repli fait foi.
                MinimapCalibration? stored = SettingsService.GetMinimapCalibration(
                    UnreadableConfigKey((int)screenWidth, (int)screenHeight));
                if (stored is not { Side: > 0, Status: "Confirmed" })
                {
                    LogOnce("game.cfg illisible et aucune mesure confirmée : géométrie inconnue", null);
                    return MinimapGeometry.Unknown;
                }
                bool gauche = stored.Left + stored.Side / 2 < screenWidth / 2;
                return Anchored(stored.Side, screenWidth, screenHeight, gauche, true).Offset(left, top);
            }

            PersistedHud? persisted = ReadPersisted(lecture.Path!).Hud;
            ContextGeometry context = ForContext(lecture.Lines, screenWidth, screenHeight, dpiScale,
                                                 SettingsService.GetMinimapCalibration, persisted);
            if (context.Disagreement is not null)
                LogConflictOnce(context.Disagreement);
            if (context.Divergences is { Count: > 0 } divergences)
                LogConflictOnce($"{context.Key} : game.cfg et PersistedSettings.json divergent (game.cfg≠persisté : " +
                                string.Join(" ; ", divergences) + ") — " +
                                (context.Geometry is null ? "géométrie inconnue, calques masqués" : "même géométrie des deux côtés"));
            if (context.Geometry is not MinimapGeometry geometry)
            {
                if (context.Divergences is not { Count: > 0 })
                    LogOnce($"{context.Key} : contexte hors loi prouvée et sans mesure confirmée : géométrie inconnue", null);
                return MinimapGeometry.Unknown;
            }
            return geometry.Offset(left, top);
        }
        catch (Exception ex)
        {
            LogOnce("exception", ex);
            return MinimapGeometry.Unknown;
        }
    }
}
