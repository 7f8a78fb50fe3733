using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Models;

namespace Logiciel_Assistant_LOL.Services
{
    /// <summary>
    /// Ecrit, au lock-in de champion select, les runes du build actif dans une page du client (LOLPerks).
    ///
    /// <para>
    /// Page reconnue par son NOM exact "🐉 Wyrm Forge" parmi celles qui ne sont pas temporaires (pages recommandees Riot).
    /// Ordre d'ecriture : <b>remplacement</b> de notre page par <c>PUT /lol-perks/v1/pages/{id}</c> ; sinon <b>creation</b> par
    /// <c>POST /lol-perks/v1/pages</c> s'il reste un emplacement (<c>ownedPageCount</c> de l'inventaire) ; sinon reecriture de la
    /// page designee par l'utilisateur pour ce compte, si elle existe et est reecrivable.
    /// </para>
    ///
    /// <para>
    /// Kill switch utilisateur : flag <c>rune_page_apply_enabled</c>. Cascade, premier verrou vrai gagne :
    /// <br/>1. kill switch coupe : aucun appel LCU ;
    /// <br/>2. aucun build correspondant au champion : aucun appel LCU ;
    /// <br/>3. build actif avec page complete : ECRITURE ;
    /// <br/>4. build correspondant mais inactif : rien ne s'ecrit (<see cref="RunePageOutcome.InactiveBuild"/>) ;
    /// <br/>5. build actif sans page complete : runes d'origine du client (<see cref="RunePageOutcome.NoRunes"/>).
    /// Toute exception inattendue est avalee et tracee via <see cref="App.LogError(string, Exception)"/>.
    /// </para>
    /// </summary>
    public static class RunePageService
    {
        public const string PageName = "🐉 Wyrm Forge";

        /// <summary>Kill switch de l'ecriture de la page de runes.</summary>
        internal const string ApplyFlagKey = "rune_page_apply_enabled";

        /// <summary>Dernier resultat de cette session, avec le champion et l'heure, pour l'avertissement affiche a l'ecran.</summary>
        public static RunePageResult? LastResult { get; private set; }

        /// <summary>
        /// Une application en vol a la fois : le lock-in peut se declencher en rafale, deux "en vol" croiseraient le
        /// POST et le PUT et pourraient creer deux de nos pages.
        /// </summary>
        private static Task<RunePageOutcome>? _enVol;

        private static readonly object _volLock = new();

        /// <summary>Pages lues au moment de l'ecriture, comparees a la relecture de fin de champion select.</summary>
        private static List<LcuPageRead>? _pagesAtApply;

        /// <summary>Applique la page de runes du build actif du champion, une seule application en vol a la fois.</summary>
        public static Task<RunePageOutcome> ApplyForChampionAsync(string champion)
        {
            lock (_volLock)
            {
                if (_enVol is { IsCompleted: false } courante)
                    return courante;
                return _enVol = ApplyOnceAsync(champion);
            }
        }

        /// <summary>True si le resultat provient d'une tentative d'ecriture menee a son terme.</summary>
        public static bool IsFinal(RunePageOutcome outcome) =>
            outcome is RunePageOutcome.Replaced or RunePageOutcome.Created or RunePageOutcome.NoSlotAvailable
                or RunePageOutcome.Failed or RunePageOutcome.DesignatedRewritten;

        /// <summary>
        /// True si une nouvelle application peut etre tentee apres synchronisation : seules les ecritures reussies
        /// (<c>Replaced</c>, <c>Created</c>, <c>DesignatedRewritten</c>) sont figees.
        /// </summary>
        public static bool ShouldRearmAfterSync(RunePageOutcome? lastOutcome)
            => lastOutcome is not (RunePageOutcome.Replaced or RunePageOutcome.Created or RunePageOutcome.DesignatedRewritten);

        /// <summary>
        /// Resultat a signaler pour ce champion : aucun si tout s'est bien passe, si le resultat concerne un autre champion
        /// ou s'il date de plus de <see cref="NoticeMaxAge"/>.
        /// </summary>
        public static RunePageOutcome? NoticeFor(RunePageResult? result, string champion, DateTime now)
        {
            if (result is not { } r)
                return null;

            if (r.Outcome is RunePageOutcome.NothingToApply or RunePageOutcome.Replaced or RunePageOutcome.Created
                or RunePageOutcome.DesignatedRewritten)
                return null;

            var cle = LiveGameService.ChampionKey(champion);
            if (cle.Length == 0 || cle != LiveGameService.ChampionKey(r.Champion))
                return null;

            if (now - r.At > NoticeMaxAge || now < r.At)
                return null;

            return r.Outcome;
        }

        /// <summary>Texte de l'avertissement pour un resultat, ou null s'il n'y a rien a afficher.</summary>
        public static string? NoticeText(RunePageOutcome? outcome, OverlayRunesDict t) => outcome switch
        {
            RunePageOutcome.InactiveBuild => t.InactiveBuild,
            RunePageOutcome.NoRunes => t.NoRunes,
            RunePageOutcome.NoSlotAvailable => t.NoSlot,
            RunePageOutcome.DesignatedPageUnavailable => t.DesignatedUnavailable,
            RunePageOutcome.LcuUnavailable => t.LcuUnavailable,
            RunePageOutcome.Failed => t.Failed,
            _ => null
        };

        /// <summary>Dernier resultat d'application de la session.</summary>
        public static RunePageOutcome LastOutcome { get; private set; } = RunePageOutcome.NothingToApply;

        private static async Task<RunePageOutcome> ApplyOnceAsync(string champion)
        {
            var trace = new ApplyTrace { Champion = champion };
            try
            {
                LastOutcome = await ApplyCoreAsync(champion, trace);
            }
            catch (Exception ex)
            {
                LogWriter("RunePageService.ApplyForChampionAsync : " + ex);
                LastOutcome = RunePageOutcome.Failed;
                trace.Exception = ex.GetType().Name;
            }

            LastResult = new RunePageResult(LastOutcome, champion, DateTime.Now);
            LogOutcome(Describe(LastOutcome, trace));
            return LastOutcome;
        }

        private static async Task<RunePageOutcome> ApplyCoreAsync(string champion, ApplyTrace trace)
        {
            if (!FeatureFlagService.IsEnabled(ApplyFlagKey))
            {
                trace.FlagOff = true;
                return RunePageOutcome.NothingToApply;
            }

            var (page, outcome) = Resolve(champion);
            if (page is null)
                return outcome;

            var pages = await Lcu.GetPagesAsync();
            trace.SetPages(pages);
            _pagesAtApply = pages?.ToList();

            var inventaire = await Lcu.GetInventoryAsync();
            trace.OwnedPageCount = inventaire?.OwnedPageCount;

            var existing = pages?.FirstOrDefault(IsOurPage);
            trace.OurPageId = existing?.Id;
            if (existing is null && !await LcuReachableAsync())
                return RunePageOutcome.LcuUnavailable;

            long? designee = null;
            if (existing is null && !HasFreeSlot(pages, inventaire))
            {
                var compte = await Lcu.GetAccountIdAsync();
                designee = compte is not null ? DesignatedPageFor(compte) : null;
                trace.DesignatedPageId = designee;
            }

            var plan = PlanWrite(pages, inventaire, designee);
            trace.Plan = plan.Detail;
            var ecriture = new LcuPageWrite
            {
                Name = PageName,
                PrimaryStyleId = page.Primary.Tree,
                SubStyleId = page.Secondary.Tree,
                SelectedPerkIds = page.ToSelectedPerkIds(),
                Current = true
            };

            switch (plan.Kind)
            {
                case WriteKind.PutOurs:
                case WriteKind.PutDesignated:
                {
                    var res = await Lcu.SendAsync(HttpMethod.Put, $"/lol-perks/v1/pages/{plan.PageId}", ecriture);
                    if (res is null)
                        return RunePageOutcome.LcuUnavailable;
                    using (res)
                    {
                        await trace.RecordAsync("PUT", res);
                        if (!res.IsSuccessStatusCode)
                            return RunePageOutcome.Failed;
                    }
                    await SetCurrentPageAsync(plan.PageId!.Value);
                    return plan.Kind == WriteKind.PutOurs ? RunePageOutcome.Replaced : RunePageOutcome.DesignatedRewritten;
                }

                case WriteKind.Post:
                {
                    var post = await Lcu.SendAsync(HttpMethod.Post, "/lol-perks/v1/pages", ecriture);
                    if (post is null)
                        return RunePageOutcome.LcuUnavailable;
                    using (post)
                    {
                        await trace.RecordAsync("POST", post);
                        if (!post.IsSuccessStatusCode)
                            return RunePageOutcome.Failed;
                    }
                    // le client attribue l'id a la creation : on relit pour activer la page creee
                    var creee = (await Lcu.GetPagesAsync())?.FirstOrDefault(IsOurPage);
                    if (creee is not null)
                        await SetCurrentPageAsync(creee.Id);
                    return RunePageOutcome.Created;
                }

                case WriteKind.DesignatedUnavailable:
                    return RunePageOutcome.DesignatedPageUnavailable;

                case WriteKind.NoSlot:
                default:
                    return RunePageOutcome.NoSlotAvailable;
            }
        }

        /// <summary>
        /// Relecture des pages en fin de champion select, a titre de diagnostic : aucune ecriture, seules les differences
        /// avec les pages lues au moment de l'ecriture sont journalisees.
        /// </summary>
        public static async Task RecheckPagesAfterChampSelectAsync()
        {
            var avant = _pagesAtApply;
            _pagesAtApply = null;
            if (avant is null)
                return;

            try
            {
                var apres = await Lcu.GetPagesAsync();
                LogWriter("relecture des pages en fin de champion select (diagnostic, aucune écriture) — "
                    + (DescribePageChanges(avant, apres) ?? "pages inchangées"));
            }
            catch (Exception ex)
            {
                App.LogError("RunePageService.RecheckPagesAfterChampSelectAsync", ex);
            }
        }

        /// <summary>Pages apparues ou disparues (ou modifiees) entre deux lectures, ou null si rien n'a change.</summary>
        internal static string? DescribePageChanges(IReadOnlyCollection<LcuPageRead> before, IReadOnlyCollection<LcuPageRead>? after)
        {
            static string Fiche(LcuPageRead p) =>
                $"{p.Id} « {p.Name} » éd={(p.IsEditable ? 1 : 0)} sup={(p.IsDeletable ? 1 : 0)} temp={(p.IsTemporary ? 1 : 0)}";

            if (after is null)
                return "relecture impossible (client injoignable)";

            var avant = before.Select(Fiche).ToHashSet();
            var apres = after.Select(Fiche).ToHashSet();
            var apparues = apres.Where(f => !avant.Contains(f)).ToList();
            var disparues = avant.Where(f => !apres.Contains(f)).ToList();
            if (apparues.Count == 0 && disparues.Count == 0)
                return null;

            var parties = new List<string>();
            if (apparues.Count > 0)
                parties.Add("apparues ou modifiées : " + string.Join(" | ", apparues));
            if (disparues.Count > 0)
                parties.Add("disparues ou modifiées : " + string.Join(" | ", disparues));
            return string.Join(" ; ", parties);
        }

        /// <summary>
        /// Plan d'ecriture (fonction pure) : notre page d'abord, puis creation s'il reste un emplacement, puis la page
        /// designee si elle existe et est reecrivable.
        /// </summary>
        internal static WritePlan PlanWrite(IReadOnlyCollection<LcuPageRead>? pages, LcuPerksInventory? inv, long? designatedPageId)
        {
            if (pages?.FirstOrDefault(IsOurPage) is { } ours)
                return new WritePlan(WriteKind.PutOurs, ours.Id, $"PUT notre page {ours.Id}");

            if (HasFreeSlot(pages, inv))
                return new WritePlan(WriteKind.Post, null, "POST : emplacement libre");

            if (designatedPageId is not { } id)
                return new WritePlan(WriteKind.NoSlot, null, "compte plein, aucune page désignée");

            if (pages?.FirstOrDefault(p => p.Id == id) is not { } designee)
                return new WritePlan(WriteKind.DesignatedUnavailable, null, $"page désignée {id} introuvable sur ce compte");

            if (!IsRewritableTarget(designee))
                return new WritePlan(WriteKind.DesignatedUnavailable, null,
                    $"page désignée {id} non réécrivable (éditable {designee.IsEditable}, supprimable {designee.IsDeletable}, "
                    + $"temporaire {designee.IsTemporary})");

            return new WritePlan(WriteKind.PutDesignated, id, $"PUT page désignée {id}");
        }

        /// <summary>Page recommandee par Riot : exclue de la reconnaissance et du compte des emplacements.</summary>
        internal static bool IsRiotRecommended(LcuPageRead page) => page.IsTemporary;

        /// <summary>Cible valide pour une reecriture : editable, supprimable et non recommandee.</summary>
        internal static bool IsRewritableTarget(LcuPageRead page) =>
            page.IsEditable && page.IsDeletable && !IsRiotRecommended(page);

        /// <summary>Pages du compte que l'utilisateur peut designer pour la reecriture.</summary>
        public static async Task<IReadOnlyList<(long Id, string Name)>?> ListRewritablePagesAsync()
        {
            try
            {
                var pages = await Lcu.GetPagesAsync();
                return pages?
                    .Where(IsRewritableTarget)
                    .Select(p => (p.Id, p.Name ?? ""))
                    .ToList();
            }
            catch (Exception ex)
            {
                App.LogError("RunePageService.ListRewritablePagesAsync", ex);
                return null;
            }
        }

        internal static RunePage? ResolveRunePage(string champion) => Resolve(champion).Runes;

        /// <summary>Page de runes du build actif du champion, ou la raison pour laquelle il n'y en a pas.</summary>
        internal static (RunePage? Runes, RunePageOutcome Outcome) Resolve(string champion)
        {
            ItemBuildService.EnsureLoaded();

            var active = ItemBuildService.GetActiveBuildsForChampion(champion)
                .Select(b => b.Runes).FirstOrDefault(p => p is not null && p.IsComplete);
            if (active is not null)
                return (active, RunePageOutcome.NothingToApply);

            var cle = LiveGameService.ChampionKey(champion);
            if (cle.Length == 0)
                return (null, RunePageOutcome.NothingToApply);

            var mine = ItemBuildService.Builds.Where(b => LiveGameService.ChampionKey(b.Champion) == cle).ToList();

            // une page complete existe, mais sur un build inactif
            if (mine.Any(b => !b.IsActive && b.Runes is { IsComplete: true }))
                return (null, RunePageOutcome.InactiveBuild);

            // build actif sans page complete : les runes du client restent en place
            if (mine.Any(b => b.IsActive))
                return (null, RunePageOutcome.NoRunes);

            return (null, RunePageOutcome.NothingToApply);
        }

        internal static async Task<LcuPageRead?> FindOurPageAsync()
        {
            return (await Lcu.GetPagesAsync())?.FirstOrDefault(IsOurPage);
        }

        /// <summary>Notre page : reconnue par son NOM exact parmi celles qui ne sont pas recommandees.</summary>
        internal static bool IsOurPage(LcuPageRead page) => !IsRiotRecommended(page) && string.Equals(page.Name?.Trim(), PageName, StringComparison.OrdinalIgnoreCase);

        /// <summary>True s'il reste une place pour CREER une page, d'apres l'inventaire et les pages lues.</summary>
        internal static async Task<bool> HasFreeSlotAsync()
        {
            var inv = await Lcu.GetInventoryAsync();
            return HasFreeSlot(await Lcu.GetPagesAsync(), inv);
        }

        /// <summary>
        /// Fonction pure : les pages non recommandees sont comptees contre <c>ownedPageCount</c>. Sans inventaire ou sans
        /// pages, aucun emplacement n'est suppose libre.
        /// </summary>
        internal static bool HasFreeSlot(IReadOnlyCollection<LcuPageRead>? pages, LcuPerksInventory? inv)
        {
            if (inv is not { OwnedPageCount: > 0 })
                return false;

            if (pages is null)
                return false;

            return pages.Count(p => !IsRiotRecommended(p)) < inv.OwnedPageCount;
        }

        private static async Task<bool> LcuReachableAsync()
        {
            var res = await Lcu.SendAsync(HttpMethod.Get, "/lol-perks/v1/pages", null);
            if (res is null)
                return false;
            using (res)
                return res.IsSuccessStatusCode;
        }

        private static async Task SetCurrentPageAsync(long id)
        {
            var res = await Lcu.SendAsync(HttpMethod.Put, "/lol-perks/v1/currentpage", id);
            res?.Dispose();
        }

        internal static string Describe(RunePageOutcome outcome, ApplyTrace t)
        {
            static string N(int? v) => v?.ToString(CultureInfo.InvariantCulture) ?? "?";
            var message = $"{outcome} — champion « {t.Champion ?? "?"} »";
            if (t.FlagOff)
                return message + " ; kill switch rune_page_apply_enabled coupé, aucun appel LCU";

            var sansAppel = outcome switch
            {
                RunePageOutcome.NothingToApply => "aucun build pour ce champion",
                RunePageOutcome.InactiveBuild => "un build porte une page complète mais n'est pas ACTIF sur cette machine",
                RunePageOutcome.NoRunes => "build actif sans page de runes complète",
                _ => null
            };
            if (sansAppel is not null)
                return message + " ; " + sansAppel + ", aucun appel LCU";

            message += $" ; pages {N(t.PageCount)} (éditables {N(t.EditableCount)}, supprimables {N(t.DeletableCount)}, temporaires {N(t.TemporaryCount)})"
                + $" ; quota ownedPageCount {N(t.OwnedPageCount)} ; page Wyrm Forge {t.OurPageId?.ToString(CultureInfo.InvariantCulture) ?? "absente"}";
            if (t.DesignatedPageId is { } dq)
                message += " ; page désignée " + dq.ToString(CultureInfo.InvariantCulture);
            if (t.Plan is not null)
                message += " ; plan : " + t.Plan;
            if (t.Http is not null)
                message += " ; " + t.Http;
            if (t.PagesDetail is not null)
                message += " ; détail : " + t.PagesDetail;
            if (t.Exception is not null)
                message += " ; exception " + t.Exception;
            return message;
        }

        /// <summary>Dernier message journalise : un tir repete identique n'inonde pas le log.</summary>
        private static string? _lastLogged;

        private static void LogOutcome(string message)
        {
            if (message == _lastLogged)
                return;
            _lastLogged = message;
            LogWriter(message);
        }

        /// <summary>Longueur maximale du corps de reponse LCU recopie dans la trace.</summary>
        internal const int MaxLoggedBody = 300;

        /// <summary>Age au-dela duquel un resultat n'est plus signale.</summary>
        internal static readonly TimeSpan NoticeMaxAge = TimeSpan.FromMinutes(20);

        /// <summary>Page designee pour la reecriture, par identifiant de compte.</summary>
        internal static Func<string, long?> DesignatedPageFor { get; set; } =
            compte => SettingsService.GetRunePageRewriteTarget(compte)?.PageId;

        /// <summary>Acces au client (remplacable dans les tests).</summary>
        internal static IRuneLcu Lcu { get; set; } = new LiveRuneLcu();

        /// <summary>Ecriture du journal de diagnostic.</summary>
        internal static Action<string> LogWriter { get; set; } =
            m => App.LogError("RunePageService", new InvalidOperationException(m));

        internal enum WriteKind { PutOurs, Post, PutDesignated, DesignatedUnavailable, NoSlot }

        /// <summary>Plan decide par <see cref="PlanWrite"/></summary>
        internal readonly record struct WritePlan(WriteKind Kind, long? PageId, string Detail);

        internal interface IRuneLcu
        {
            Task<List<LcuPageRead>?> GetPagesAsync();
            Task<LcuPerksInventory?> GetInventoryAsync();
            Task<HttpResponseMessage?> SendAsync(HttpMethod method, string path, object? body = null);
            Task<string?> GetAccountIdAsync();
        }

        private sealed class LiveRuneLcu : IRuneLcu
        {
            public Task<List<LcuPageRead>?> GetPagesAsync() =>
                LcuService.GetJsonAsync<List<LcuPageRead>>("/lol-perks/v1/pages");

            public Task<LcuPerksInventory?> GetInventoryAsync() =>
                LcuService.GetJsonAsync<LcuPerksInventory>("/lol-perks/v1/inventory");

            public Task<HttpResponseMessage?> SendAsync(HttpMethod method, string path, object? body = null) =>
                LcuService.SendAsync(method, path, body);

            public async Task<string?> GetAccountIdAsync() =>
                (await LcuService.GetCurrentSummonerAsync())?.Item1;
        }

        /// <summary>Trace non sensible d'une application, journalisee par <see cref="Describe"/>.</summary>
        internal sealed class ApplyTrace
        {
            public string? Champion { get; set; }
            public bool FlagOff { get; set; }
            public int? PageCount { get; set; }
            public int? EditableCount { get; set; }
            public int? DeletableCount { get; set; }
            public int? OwnedPageCount { get; set; }
            public long? OurPageId { get; set; }
            public int? TemporaryCount { get; set; }
            public long? DesignatedPageId { get; set; }
            public string? Plan { get; set; }
            public string? PagesDetail { get; set; }
            public string? Http { get; set; }
            public string? Exception { get; set; }

            public void SetPages(IReadOnlyCollection<LcuPageRead>? pages)
            {
                if (pages is null)
                    return;

                PageCount = pages.Count;
                EditableCount = pages.Count(p => p.IsEditable);
                DeletableCount = pages.Count(p => p.IsDeletable);
                TemporaryCount = pages.Count(p => p.IsTemporary);
                PagesDetail = string.Join(" | ", pages.Select(p =>
                    $"{p.Id} « {p.Name} » éd={(p.IsEditable ? 1 : 0)} sup={(p.IsDeletable ? 1 : 0)} "
                    + $"temp={(p.IsTemporary ? 1 : 0)} recoOverride={(p.IsRecommendationOverride ? 1 : 0)}"));
            }

            public async Task RecordAsync(string verb, HttpResponseMessage res)
            {
                Http = $"{verb} → {(int)res.StatusCode}";
                if (res.IsSuccessStatusCode)
                    return;

                var corps = await res.Content.ReadAsStringAsync();
                if (corps.Length > MaxLoggedBody)
                    corps = corps[..MaxLoggedBody] + "…";
                Http = Http + " " + corps;
            }
        }

        internal class LcuPageRead
        {
            public long Id { get; set; }
            public string? Name { get; set; }
            public bool IsDeletable { get; set; }
            public bool IsEditable { get; set; }
            public bool Current { get; set; }
            public bool IsTemporary { get; set; }
            public bool IsRecommendationOverride { get; set; }
        }

        internal class LcuPageWrite
        {
            [JsonPropertyName("primaryStyleId")]
            public int PrimaryStyleId { get; set; }

            [JsonPropertyName("subStyleId")]
            public int SubStyleId { get; set; }

            [JsonPropertyName("name")]
            public string Name { get; set; } = "";

            [JsonPropertyName("selectedPerkIds")]
            public List<int> SelectedPerkIds { get; set; } = new();

            [JsonPropertyName("current")]
            public bool Current { get; set; } = true;
        }

        internal class LcuPerksInventory
        {
            public int OwnedPageCount { get; set; }
        }
    }
}
