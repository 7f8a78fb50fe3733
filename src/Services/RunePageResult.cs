using System;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>
/// Result of a rune-page operation.
///
/// Field purposes:
/// <list type="bullet">
/// <item><description><see cref="Outcome"/> — terminal classification.</description></item>
/// <item><description><see cref="Champion"/> — which champion this op was for.</description></item>
/// <item><description><see cref="At"/> — timestamp of the operation.</description></item>
/// </list>
/// </summary>
public readonly record struct RunePageResult(
    RunePageOutcome Outcome,
    string Champion,
    DateTime At);
