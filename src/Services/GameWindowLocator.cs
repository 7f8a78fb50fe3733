/*
 * Holds one immutable reading of a game window's handle, process, rectangles, monitor and DPI
 * state.
 */
using System;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>
/// Record equality compares every field, so two snapshots match only when all values agree.
/// </summary>
public sealed record GameWindowSnapshot(
    nint            Hwnd,
    int             ProcessId,
    string          ClassName,
    PixelRect       Client,
    PixelRect       Window,
    PixelRect       ClientAsSeenByApp,
    PixelRect       Monitor,
    string          MonitorName,
    bool            MonitorIsPrimary,
    uint            MonitorDpi,
    string          GameDpiAwareness,
    bool            IsMinimized,
    GameWindowLayout Layout);
