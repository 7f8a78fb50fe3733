using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Input;

/// <summary>
/// Crochet clavier GLOBAL (niveau OS). Indépendant du focus fenêtre :
/// signale les touches enfoncées et relâchées.
/// </summary>
public class GlobalKeyboardHook : IDisposable
{
    private const int WH_KEYBOARD_LL = 13;
    private const int WM_KEYDOWN = 0x0100;
    private const int WM_KEYUP = 0x0101;
    private readonly LowLevelKeyboardProc _proc;
    private IntPtr _hookHandle = IntPtr.Zero;

    public event Action<Key> KeyDown;
    public event Action<Key> KeyUp;

    public GlobalKeyboardHook()
    {
        _proc = HookCallback;
        _hookHandle = SetWindowsHookEx(WH_KEYBOARD_LL, _proc, GetModuleHandle(Process.GetCurrentProcess().MainModule.ModuleName), 0);
        LastWin32Error = _hookHandle == IntPtr.Zero ? Marshal.GetLastWin32Error() : 0;
    }

    /// <summary>Handle du hook, ZERO = échec de SetWindowsHookEx.</summary>
    public IntPtr HookHandle => _hookHandle;
    /// <summary>Code d'erreur Win32 de l'installation — ZERO si elle a réussi.</summary>
    public int LastWin32Error { get; }
    /// <summary>True si SetWindowsHookEx a réussi.</summary>
    public bool IsInstalled => _hookHandle != IntPtr.Zero;

    public void Dispose()
    {
        if (_hookHandle != IntPtr.Zero)
        {
            UnhookWindowsHookEx(_hookHandle);
            _hookHandle = IntPtr.Zero;
        }
    }

    private IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
    {
        if (nCode >= 0)
        {
            Key key = KeyInterop.KeyFromVirtualKey(Marshal.ReadInt32(lParam));

            if (wParam == WM_KEYDOWN) KeyDown?.Invoke(key);
            else if (wParam == WM_KEYUP) KeyUp?.Invoke(key);
        }
        // Le hook est purement observateur : la frappe est toujours transmise.
        return CallNextHookEx(_hookHandle, nCode, wParam, lParam);
    }

    private delegate IntPtr LowLevelKeyboardProc(int nCode, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern IntPtr SetWindowsHookEx(int idHook, LowLevelKeyboardProc lpfn, IntPtr hMod, uint dwThreadId);

    [DllImport("user32.dll")]
    private static extern bool UnhookWindowsHookEx(IntPtr hhk);

    [DllImport("user32.dll")]
    private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

    [DllImport("kernel32.dll")]
    private static extern IntPtr GetModuleHandle(string lpModuleName);
}
