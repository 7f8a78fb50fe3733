/*
 * Holds a match-up list screen's localized strings as one immutable record.
 */
namespace Logiciel_Assistant_LOL.I18n;

public sealed record AnalysisMatchUpListDict(
    string Title, string New, string Empty, string Edit, string Duplicate,
    string DuplicateConfirm, string DeleteConfirm, string CopySuffix, string Versus);
