/*
 * Immutable positional record bundling the Jungle, Scenarios and Workshop dictionaries, with
 * value-based equality.
 */
namespace Logiciel_Assistant_LOL.I18n
{
    public sealed record StrategyDict(JungleDict Jungle, ScenariosDict Scenarios, WorkshopDict Workshop);
}
