/*
 * Groups display strings for scenario phases, drawing tools, ward types, ping types and hints into
 * immutable positional records with one string per option, compared by value as records are.
 */
#nullable enable

namespace Logiciel_Assistant_LOL.I18n;

public sealed record ScenarioPhasesDict(string All, string Early, string Mid, string Late);
public sealed record ScenarioToolsDict(string Select, string Ward, string Arrow, string Zone, string Ping, string Lane, string Erase);
public sealed record ScenarioWardTypesDict(string Yellow, string Control, string Blue);
public sealed record ScenarioPingTypesDict(string Danger, string Help, string Fight);
public sealed record ScenarioHintsDict(string ArrowStart, string ArrowEnd, string Ward, string Ping, string Zone, string Lane, string None);
