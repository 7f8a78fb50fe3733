/*
 * Shows a text notice centred near the top of the work area, with an optional page-choice button.
 * Clicks are reported through the Dismissed and ChoosePageRequested events. Once the native handle
 * exists, the window gains no-activate and tool-window styles, and a message hook refuses
 * activation on mouse clicks. Close only hides the window, so ShowNotice can reuse it.
 */
using System.Runtime.InteropServices;
using System;
using System.Windows;
using System.Windows.Interop;
using Logiciel_Assistant_LOL.I18n;

namespace Logiciel_Assistant_LOL.Views
{
    /// <summary>
    /// Top-centre of the screen, <c>WS_EX_NOACTIVATE</c> + <c>ShowActivated=False</c>
    /// so it never disturbs the League client window it's shown over.
    /// </summary>
    public partial class RuneNoticeWindow : Window
    {
        private const int GWL_EXSTYLE = -20;
        internal const int WS_EX_NOACTIVATE = 0x08000000;
        private const int WS_EX_TOOLWINDOW = 0x00000080;
        private const int WM_MOUSEACTIVATE = 0x0021;
        private const int MA_NOACTIVATE = 3;

        public event Action? Dismissed;
        public event Action? ChoosePageRequested;

        public RuneNoticeWindow()
        {
            InitializeComponent();
            // SourceInitialized is the first point where the native window handle exists, so the
            // styles can be applied only then.
            SourceInitialized += (_, _) => MakeNonActivating();
        }

        public void ShowNotice(string text, bool offerPageChoice)
        {
            NoticeText.Text = text;
            ChoosePageButton.Visibility = offerPageChoice ? Visibility.Visible : Visibility.Collapsed;
            // Show is called only while the window is hidden, so a repeated notice just updates
            // the text and position.
            if (!IsVisible) Show();

            // Re-measure after the text/visibility change, then re-centre.
            UpdateLayout();
            var wa = SystemParameters.WorkArea;
            // Centres horizontally within the work area. For example, with a 1920-wide work area
            // at 0 and a 600 px window, Left is 660 and Top is 24.
            Left = wa.Left + (wa.Width - ActualWidth) / 2;
            Top = wa.Top + 24;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Hiding keeps the window instance for later calls to ShowNotice.
            Hide();
            Dismissed?.Invoke();
        }

        private void ChoosePage_Click(object sender, RoutedEventArgs e)
            => ChoosePageRequested?.Invoke();

        private void MakeNonActivating()
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            long ex = GetWindowLongPtr(hwnd, GWL_EXSTYLE).ToInt64();
            // ORs the new flags into the existing extended style so other bits are kept. The
            // tool-window flag keeps it off the taskbar.
            SetWindowLongPtr(hwnd, GWL_EXSTYLE, new IntPtr(ex | WS_EX_NOACTIVATE | WS_EX_TOOLWINDOW));
            HwndSource.FromHwnd(hwnd)?.AddHook(NoActivateHook);
        }

        private static IntPtr NoActivateHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // MA_NOACTIVATE lets the click reach the window's buttons without making the window
            // active.
            if (msg == WM_MOUSEACTIVATE) { handled = true; return new IntPtr(MA_NOACTIVATE); }
            return IntPtr.Zero;
        }

        [DllImport("user32.dll", EntryPoint = "GetWindowLongPtrW")]
        private static extern IntPtr GetWindowLongPtr(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW")]
        private static extern IntPtr SetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong);
    }
}
