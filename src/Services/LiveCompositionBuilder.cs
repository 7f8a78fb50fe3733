using System.Text.Json;
using Logiciel_Assistant_LOL.Models;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>
/// Composition de la partie en cours (onglet Partie en direct), lue dans la liste des joueurs de
/// <see cref="LiveGameService"/> : équipe, champion (clé Data Dragon), poste, joueur local.
/// </summary>
public static class LiveCompositionBuilder
{
    /// <summary>Composition de la partie en cache ; null sans partie. <paramref name="version"/> sert aux icônes.</summary>
    public static LiveComposition? FromCache(string version) =>
        LiveGameService.GetCachedPlayerList() is { } players
            ? Build(players.RootElement, LiveGameService.GetLocalPlayerName(), LiveGameService.GetGameMode(), version)
            : null;

    /// <summary>Répartit les joueurs par côté (ORDER = bleu, CHAOS = rouge, autre = inconnu) ; le joueur local
    /// est celui dont le <c>riotIdGameName</c> vaut <paramref name="localName"/>.</summary>
    public static LiveComposition Build(JsonElement players, string localName, string gameMode, string version)
    {
        var composition = new LiveComposition { GameMode = gameMode };
        foreach (var p in players.EnumerateArray())
        {
            string key = LiveGameService.PlayerChampionKey(p);
            string riotId = LiveGameService.Str(p, "riotId");
            var row = new LivePlayerRow
            {
                Side = LiveGameService.Str(p, "team") switch { "ORDER" => TeamSide.Order, "CHAOS" => TeamSide.Chaos, _ => TeamSide.Unknown },
                IsLocal = localName.Length > 0 && LiveGameService.Str(p, "riotIdGameName") == localName,
                ChampionKey = key,
                ChampionName = LiveGameService.Str(p, "championName"),
                // Riot ID complet (« nom#tag ») : c'est lui que la recherche de partie du backend attend.
                SummonerName = riotId.Contains('#') ? riotId : LiveGameService.Str(p, "riotIdGameName"),
                Position = LiveGameService.PositionOf(p),
                ChampionIconUri = version.Length > 0 && key.Length > 0 ? LiveGameService.ChampionIcon(key, version) : "",
            };
            if (row.IsLocal) composition.LocalSide = row.Side;
            (row.Side switch { TeamSide.Order => composition.Order, TeamSide.Chaos => composition.Chaos, _ => composition.Unknown }).Add(row);
        }
        return composition;
    }
}
