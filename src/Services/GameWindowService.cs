using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>Rectangle en pixels physiques de l'écran.</summary>
public readonly record struct PixelRect(int Left, int Top, int Width, int Height)
{
    public bool IsEmpty => Width <= 0 || Height <= 0;
}

/// <summary>
/// Suit la fenêtre du jeu (classe <c>RiotWindowClass</c>) pendant la vie de l'overlay : zone client, fenêtre et
/// écran en pixels physiques, DPI, état minimisé. <see cref="Current"/> est relu chaque seconde, hors du thread UI.
/// </summary>
public static class GameWindowService
{
    private const string GameWindowClass = "RiotWindowClass";
    private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(1);

    private static Timer? _timer;
    private static nint _overlayHwnd;
    private static volatile GameWindowSnapshot? _current;
    private static readonly Dictionary<string, string> _lastDiagnostic = new();

    /// <summary>Dernier relevé de la fenêtre du jeu ; null sans jeu.</summary>
    public static GameWindowSnapshot? Current => _current;

    public static void Start(nint overlayHwnd)
    {
        _overlayHwnd = overlayHwnd;
        _timer ??= new Timer(_ => Poll(), null, TimeSpan.Zero, PollInterval);
    }

    public static void Stop()
    {
        _timer?.Dispose();
        _timer = null;
        _current = null;
        _overlayHwnd = nint.Zero;
        lock (_lastDiagnostic) _lastDiagnostic.Clear();
    }

    /// <summary>
    /// Le jeu (ou l'overlay posé dessus) est-il au premier plan, et quelle fenêtre l'est, pour le journal.
    /// </summary>
    public static (bool InForeground, string Foreground) ForegroundForCapture()
    {
        nint foreground = GetForegroundWindow();
        if (foreground == nint.Zero) return (false, "aucune fenêtre");
        GetWindowThreadProcessId(foreground, out uint pid);
        var game = _current;
        bool inForeground = foreground == _overlayHwnd
                            || game != null && (foreground == game.Hwnd || pid == game.ProcessId);
        var title = new StringBuilder(256);
        GetWindowText(foreground, title, title.Capacity);
        return (inForeground, $"« {title} » ({ClassName(foreground)}, pid {pid})");
    }

    /// <summary>Ligne de diagnostic, écrite seulement quand le message d'une source change.</summary>
    public static void Diagnostic(string source, string message, bool anomaly = false)
    {
        lock (_lastDiagnostic)
        {
            if (_lastDiagnostic.TryGetValue(source, out var last) && last == message) return;
            _lastDiagnostic[source] = message;
        }
        LogError($"GameWindowService[{source}]", new InvalidOperationException(anomaly ? "ANOMALIE — " + message : message));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void LogError(string source, Exception ex) => App.LogError(source, ex);

    private static void Poll()
    {
        try
        {
            var snapshot = Locate();
            _current = snapshot;
            Diagnostic("fenêtre du jeu", snapshot == null
                ? "aucune fenêtre de jeu"
                : $"client {snapshot.Client}, écran {snapshot.MonitorName} {snapshot.Monitor} (principal : {snapshot.MonitorIsPrimary}, " +
                  $"{snapshot.MonitorDpi} dpi), DPI du jeu {snapshot.GameDpiAwareness}, {snapshot.Layout}" +
                  (snapshot.IsMinimized ? ", minimisé" : ""));
        }
        catch (Exception ex)
        {
            _current = null;
            Diagnostic("fenêtre du jeu", ex.GetType().Name + " : " + ex.Message, true);
        }
    }

    private static GameWindowSnapshot? Locate()
    {
        nint hwnd = FindWindow(GameWindowClass, null);
        if (hwnd == nint.Zero) return null;
        GetWindowThreadProcessId(hwnd, out uint pid);
        bool minimized = IsIconic(hwnd);
        var clientAsSeen = ClientRect(hwnd);

        // Pixels physiques : le thread passe le temps de la lecture en « per monitor v2 ».
        nint previous = SetThreadDpiAwarenessContext(DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2);
        try
        {
            var client = ClientRect(hwnd);
            GetWindowRect(hwnd, out RECT w);
            var window = new PixelRect(w.Left, w.Top, w.Right - w.Left, w.Bottom - w.Top);
            nint monitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);
            var info = new MONITORINFOEX { cbSize = Marshal.SizeOf<MONITORINFOEX>() };
            GetMonitorInfo(monitor, ref info);
            var screen = new PixelRect(info.rcMonitor.Left, info.rcMonitor.Top,
                info.rcMonitor.Right - info.rcMonitor.Left, info.rcMonitor.Bottom - info.rcMonitor.Top);
            uint dpi = GetDpiForMonitor(monitor, 0, out uint dpiX, out _) == 0 ? dpiX : 96;
            string awareness = GetAwarenessFromDpiAwarenessContext(GetWindowDpiAwarenessContext(hwnd)) switch
            {
                0 => "unaware",
                1 => "system",
                2 => "per-monitor",
                _ => "?",
            };
            bool caption = (GetWindowLongPtr(hwnd, GWL_STYLE).ToInt64() & WS_CAPTION) == WS_CAPTION;
            GameWindowLayout layout = minimized ? GameWindowLayout.Inconnue
                : caption ? GameWindowLayout.FenetreAvecBordures
                : window == screen ? GameWindowLayout.PleinEcran
                : GameWindowLayout.FenetreSansBordure;
            return new GameWindowSnapshot(hwnd, (int)pid, ClassName(hwnd), client, window, clientAsSeen, screen,
                info.szDevice, (info.dwFlags & MONITORINFOF_PRIMARY) != 0, dpi, awareness, minimized, layout);
        }
        finally
        {
            if (previous != nint.Zero) SetThreadDpiAwarenessContext(previous);
        }
    }

    private static PixelRect ClientRect(nint hwnd)
    {
        GetClientRect(hwnd, out RECT r);
        var origin = new POINT();
        ClientToScreen(hwnd, ref origin);
        return new PixelRect(origin.X, origin.Y, r.Right - r.Left, r.Bottom - r.Top);
    }

    private static string ClassName(nint hwnd)
    {
        var name = new StringBuilder(256);
        return GetClassName(hwnd, name, name.Capacity) > 0 ? name.ToString() : "?";
    }

    private const int GWL_STYLE = -16;
    private const long WS_CAPTION = 0x00C00000;
    private const uint MONITOR_DEFAULTTONEAREST = 2;
    private const uint MONITORINFOF_PRIMARY = 1;
    private static readonly nint DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2 = -4;

    [StructLayout(LayoutKind.Sequential)]
    private struct RECT { public int Left, Top, Right, Bottom; }

    [StructLayout(LayoutKind.Sequential)]
    private struct POINT { public int X, Y; }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct MONITORINFOEX
    {
        public int cbSize;
        public RECT rcMonitor;
        public RECT rcWork;
        public uint dwFlags;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string szDevice;
    }

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern nint FindWindow(string? lpClassName, string? lpWindowName);

    [DllImport("user32.dll")]
    private static extern uint GetWindowThreadProcessId(nint hWnd, out uint lpdwProcessId);

    [DllImport("user32.dll")]
    private static extern nint GetForegroundWindow();

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int GetWindowText(nint hWnd, StringBuilder lpString, int nMaxCount);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int GetClassName(nint hWnd, StringBuilder lpClassName, int nMaxCount);

    [DllImport("user32.dll")]
    private static extern bool IsIconic(nint hWnd);

    [DllImport("user32.dll")]
    private static extern bool GetClientRect(nint hWnd, out RECT lpRect);

    [DllImport("user32.dll")]
    private static extern bool GetWindowRect(nint hWnd, out RECT lpRect);

    [DllImport("user32.dll")]
    private static extern bool ClientToScreen(nint hWnd, ref POINT lpPoint);

    [DllImport("user32.dll", EntryPoint = "GetWindowLongPtrW")]
    private static extern nint GetWindowLongPtr(nint hWnd, int nIndex);

    [DllImport("user32.dll")]
    private static extern nint MonitorFromWindow(nint hwnd, uint dwFlags);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern bool GetMonitorInfo(nint hMonitor, ref MONITORINFOEX lpmi);

    [DllImport("shcore.dll")]
    private static extern int GetDpiForMonitor(nint hmonitor, int dpiType, out uint dpiX, out uint dpiY);

    [DllImport("user32.dll")]
    private static extern nint SetThreadDpiAwarenessContext(nint dpiContext);

    [DllImport("user32.dll")]
    private static extern nint GetWindowDpiAwarenessContext(nint hwnd);

    [DllImport("user32.dll")]
    private static extern int GetAwarenessFromDpiAwarenessContext(nint value);
}
