namespace Logiciel_Assistant_LOL.I18n;

public sealed record ScenariosDict(
    ScenarioPhasesDict Phases,
    ScenarioToolsDict Tools,
    ScenarioWardTypesDict WardTypes,
    ScenarioPingTypesDict PingTypes,
    ScenarioHintsDict Hints,
    ScenarioListDict List,
    ScenarioEditorDict Editor);
