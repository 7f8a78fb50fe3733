namespace Logiciel_Assistant_LOL.I18n;

public sealed record WorkshopSharedDict(
    string Loading,
    string AllChampions,
    string ByCreator,
    string PatchBadge,
    string SortLabel,
    string SortDateDesc,
    string SortDateAsc,
    string SortMostLiked,
    string SortMostSaved,
    string SortChampionAz,
    string SortCreatorAz,
    string SaveItem,
    string SavedItem,
    string Refresh,
    string ResetFilters);
