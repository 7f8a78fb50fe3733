/*
 * Immutable set of localized equipment-screen strings: headings, loading, retry, empty, badge
 * limit and equip actions.
 */
namespace Logiciel_Assistant_LOL.I18n;

public sealed record EquipmentDict(
    string Eyebrow,
    string Title,
    string Subtitle,
    string Loading,
    string Retry,
    string Empty,
    string BadgeLimit,
    string EquippedBadge,
    string Equip,
    string Unequip);
