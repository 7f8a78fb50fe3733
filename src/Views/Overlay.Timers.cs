/*
 * Drives the overlay's periodic refresh. UpdateTimers refreshes the LiveGameService cache and
 * counts each team's elemental dragon kills to detect soul. It then builds the epic-monster
 * schedule, writes the timer texts and calls the panel updaters in a fixed order, applying
 * visibility last. UpdateDrakeScore rebuilds each team's dragon icon list from the cached event
 * feed and appends only the icons beyond those each panel already holds. ResolveNexusBaseLayout
 * turns one team's nexus turrets and inhibitors into screen centers, or returns null if any of
 * them is missing. A failed tick shows its error and logs it only when it differs from the last
 * logged one.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;
using WpfColor = System.Windows.Media.Color;

namespace Logiciel_Assistant_LOL.Views
{
    public partial class Overlay : ILocalizable
    {
        // =====================================================================
        // Base d'une équipe : nexus, tourelles du nexus et inhibiteurs
        // =====================================================================
        private NexusBaseLayout? ResolveNexusBaseLayout(string equipe, double size, MinimapLayerOffset offset)
        {
            // The nexus must resolve first, because the turret lookup below is anchored on it;
            // without a nexus no part of the base is placed.
            if (ResolveStructure(equipe + "_Nexus", CampPositionService.NexusOverlayPositions) is not { } nexus)
                return null;

            (double, double)? TurretCenter(string cle)
            {
                // The lookup is given a function that returns this nexus whatever key it receives,
                // so both turret positions are derived from the same nexus.
                var turret = StructurePositions.NexusTurret(cle, _ => nexus);
                return turret.HasValue ? StructurePositions.Center(turret.Value, size, offset) : null;
            }

            (double, double)? InhibitorCenter(string voie)
            {
                // Inhibitor keys are the team prefix, an underscore and the lane, so for equipe
                // "X" the top lane key is "X_Top".
                var inhib = ResolveStructure(equipe + "_" + voie, CampPositionService.InhibitorOverlayPositions);
                return inhib.HasValue ? StructurePositions.Center(inhib.Value, size, offset) : null;
            }

            // Every one of the five centers is required, so a single unresolved turret or
            // inhibitor makes the whole layout null rather than partial.
            if (TurretCenter(equipe + "_P5") is not { } p5) return null;
            if (TurretCenter(equipe + "_P4") is not { } p4) return null;
            if (InhibitorCenter("Top") is not { } top) return null;
            if (InhibitorCenter("Mid") is not { } mid) return null;
            if (InhibitorCenter("Bot") is not { } bot) return null;

            return new NexusBaseLayout(p5, p4, top, mid, bot);
        }

        // =====================================================================
        // Icônes des dragons tués par équipe (ajoute seulement les nouveaux)
        // =====================================================================
        private async Task UpdateDrakeScore()
        {
            // Reads only the cache that RefreshCache filled during the current UpdateTimers tick,
            // and makes no request of its own; if either the events or the player list is missing,
            // nothing is added.
            var events = LiveGameService.GetCachedEventData();
            var players = LiveGameService.GetCachedPlayerList();
            if (events == null || players == null)
                return;

            // The panels' child counts stand for the icons already drawn. The full list is rebuilt
            // from every event, and only its tail past these counts is appended. For example, if
            // the Order panel holds 2 icons and the events now list 3 Order kills, only index 2 is
            // added.
            int orderShown = DrakeOrderPanel.Children.Count;
            int chaosShown = DrakeChaosPanel.Children.Count;
            var orderIcons = new List<string>();
            var chaosIcons = new List<string>();

            foreach (var ev in events.RootElement.GetProperty("Events").EnumerateArray())
            {
                // Only DragonKill events that carry a KillerName are counted; every other event is
                // skipped.
                if ((ev.GetProperty("EventName").GetString() ?? "") != "DragonKill" || !ev.TryGetProperty("KillerName", out var killer))
                    continue;

                string? team = LiveGameService.GetTeamFromPlayerList(players, killer.GetString() ?? "");
                string type = ev.TryGetProperty("DragonType", out var dragonType) ? dragonType.GetString() ?? "" : "";
                // Elder kills are skipped, so the panels show only elemental drakes, the same set
                // the soul count in UpdateTimers uses.
                if (type.ToLower() == "elder")
                    continue;

                // Types are matched after lowercasing, so letter case does not matter; an unknown
                // or missing type still counts and gets the generic dragon icon.
                string icon = type.ToLower() switch
                {
                    "fire" => "/Images/Monster/_infernaldrake.png",
                    "water" => "/Images/Monster/_oceandrake.png",
                    "earth" => "/Images/Monster/_mountaindrake.png",
                    "air" => "/Images/Monster/_clouddrake.png",
                    "hextech" => "/Images/Monster/_hextechdrake.png",
                    "chemtech" => "/Images/Monster/_chemtechdrake.png",
                    _ => "/Images/Monster/_dragon.png",
                };

                // A kill whose killer maps to neither ORDER nor CHAOS goes into neither list, so
                // it is never shown.
                if (team == "ORDER")
                    orderIcons.Add(icon);
                else if (team == "CHAOS")
                    chaosIcons.Add(icon);
            }

            for (int i = orderShown; i < orderIcons.Count; i++)
                DrakeOrderPanel.Children.Add(BuildDrakeIcon(orderIcons[i], true));
            for (int i = chaosShown; i < chaosIcons.Count; i++)
                DrakeChaosPanel.Children.Add(BuildDrakeIcon(chaosIcons[i], true));
        }

        // =====================================================================
        // Tick principal : timers d'objectifs, sorts ennemis, buffs, panneaux
        // =====================================================================
        private async Task UpdateTimers()
        {
            HideExpiredTickError();
            try
            {
                // Must come first: the getters below, and UpdateDrakeScore later in this tick, all
                // read the data this call caches.
                await LiveGameService.RefreshCache();

                double gameTime = LiveGameService.GetGameTime();
                var player = LiveGameService.GetActivePlayerData();
                var abilityLevels = LiveGameService.GetAbilityLevels();
                var champion = LiveGameService.GetLocalPlayerChampion();
                var lastDragon = LiveGameService.GetLastDragonKillTime();
                var lastBaron = LiveGameService.GetLastBaronKillTime();
                var lastHerald = LiveGameService.GetLastHeraldKillTime();
                var lastVoidgrub = LiveGameService.GetLastVoidgrubKillTime();
                int voidgrubCount = LiveGameService.GetVoidgrubKillCount();
                int heraldCount = LiveGameService.GetHeraldKillCount();
                var dragon = LiveGameService.GetCurrentDragonInfo();
                var events = LiveGameService.GetCachedEventData();
                var players = LiveGameService.GetCachedPlayerList();

                // Âme : une équipe a tué 4 dragons élémentaires
                int orderDrakes = 0;
                int chaosDrakes = 0;
                bool soulReached = false;
                if (events != null && players != null)
                {
                    foreach (var ev in events.RootElement.GetProperty("Events").EnumerateArray())
                    {
                        if ((ev.GetProperty("EventName").GetString() ?? "") != "DragonKill")
                            continue;

                        string type = ev.TryGetProperty("DragonType", out var dragonType) ? dragonType.GetString() ?? "" : "";
                        if (type.ToLower() == "elder")
                            continue;

                        string? team = ev.TryGetProperty("KillerName", out var killer)
                            ? LiveGameService.GetTeamFromPlayerList(players, killer.GetString() ?? "")
                            : null;
                        if (team == "ORDER")
                            orderDrakes++;
                        else if (team == "CHAOS")
                            chaosDrakes++;
                    }
                    // Soul means four elemental dragons for one team; for example, Order 4 and
                    // Chaos 1 gives true. If the events or the player list are missing, it stays
                    // false.
                    soulReached = orderDrakes >= 4 || chaosDrakes >= 4;
                }

                var schedule = EpicSchedule.From(gameTime, lastDragon, soulReached, dragon?.IconPath, dragon?.ColorHex,
                    lastBaron, lastHerald, heraldCount, lastVoidgrub, voidgrubCount);
                _lastSchedule = schedule;

                if (!_friseClock.IsInitialized || Math.Abs(gameTime - _friseClock.LastSyncedGameTime) > PathCampRadiusRatio)
                    _friseClock.Sync(gameTime);

                if (dragon != null)
                {
                    DrakeIcon.Source = LoadImageSource(dragon.IconPath);
                    // The icon and the timer color change only while dragon info exists; otherwise
                    // the previous values stay on screen. The hex string is parsed with WPF's
                    // ColorConverter.
                    DrakeTimer.Foreground = new SolidColorBrush((WpfColor)System.Windows.Media.ColorConverter.ConvertFromString(dragon.ColorHex));
                }
                DrakeTimer.Text = schedule.Dragon.TimerText;
                BaronTimer.Text = schedule.Baron.TimerText;

                // Once the Herald has despawned, its row is hidden with an animation instead of
                // having its text updated; the voidgrubs below follow the same rule.
                if (schedule.Herald.Despawned)
                    HideHeraldWithAnimation();
                else
                    HeraldTimer.Text = schedule.Herald.TimerText;

                if (schedule.Voidgrub.Despawned)
                    HideVoidgrubsWithAnimation();
                else
                    VoidgrubTimer.Text = schedule.Voidgrub.TimerText;

                // The enemy list is loaded before both summoner spell timers of each enemy are
                // advanced.
                await LoadEnemyTracker();
                foreach (var enemy in _enemies)
                {
                    UpdateSpellTimer(enemy.Spell1);
                    UpdateSpellTimer(enemy.Spell2);
                }

                UpdateVoidgrubScore();
                UpdateHeraldScore();
                await UpdateDrakeScore();
                await UpdateElderBuff(gameTime);
                await UpdateBaronBuff(gameTime);

                CheckResolutionChange();
                FollowPrimaryScreen();
                FollowGameConfig();
                TryCalibrateMinimap(gameTime);
                TryShowRunePageNotice(champion, gameTime);
                UpdateStructureMeasurement(gameTime);
                UpdateGoldDiff();
                UpdateTodoPanel();
                UpdateStatsPanel();
                UpdateComeback(gameTime);
                ApplyOverlayConfig();
                UpdatePathOverlay();
                UpdateItemBuildOverlay();
                UpdateInhibLayer();
                LiveGameService.GetLocalPlayerChampion();

                // Player spells are loaded first; the base AD refresh runs only after they are
                // loaded, and uses the normalized champion name and the current level.
                await LoadPlayerSpells();
                if (_spellsLoaded && player != null)
                    await LiveGameService.RefreshBaseAD(LiveGameService.NormalizeChampionName(champion), player.Level);

                if (_playerSpells != null && player != null)
                {
                    // The spell bar and the damage display need both the loaded spells and the
                    // active player data.
                    EnsureSpellBar(gameTime);
                    await UpdateSpellDamageDisplay(_playerSpells, abilityLevels, player);
                }

                // Visibility is applied after every panel has been updated in this tick.
                ApplyOverlayVisibility();
            }
            catch (Exception ex)
            {
                ShowTickError(ex);
                // Ne journalise qu'une fois la même erreur consécutive
                string signature = ex.GetType().FullName + ": " + ex.Message;
                // The same exception type and message, raised tick after tick, is logged only
                // once, though ShowTickError still runs every time. A different error replaces the
                // signature, so if the first error returns later it is logged again.
                if (_lastTickErrorLogged != signature)
                {
                    _lastTickErrorLogged = signature;
                    App.LogError("Overlay.UpdateTimers", ex);
                }
            }
        }

        private struct NativePoint
        {
            public int X;
            public int Y;
        }
    }
}
