/*
 * Watches the clipboard by creating a hidden zero-sized window through HwndSource and registering
 * its handle as a clipboard format listener; the window hook raises ClipboardChanged for each
 * clipboard update message. Dispose unregisters and releases the window, with the finalizer as a
 * fallback. Exceptions in the constructor are swallowed, leaving a monitor that raises no events.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace VideoShow.Server
{
    /// <summary>
    /// 剪切板监听
    /// </summary>
    public class ClipboardMonitor : IDisposable
    {
        private HwndSource _source;
        private const int WM_CLIPBOARDUPDATE = 0x031D;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool AddClipboardFormatListener(IntPtr hwnd);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RemoveClipboardFormatListener(IntPtr hwnd);

        public event EventHandler ClipboardChanged;

        public ClipboardMonitor()
        {
            try
            {
                HwndSourceParameters hwndSourceParameters = new HwndSourceParameters
                {
                    WindowStyle = 0, // WS_OVERLAPPED
                    ParentWindow = IntPtr.Zero,
                    HwndSourceHook = new HwndSourceHook(WndProc),
                    Width = 0,
                    Height = 0
                };

                _source = new HwndSource(hwndSourceParameters);
                AddClipboardFormatListener(_source.Handle);
            }
            catch
            {
                //忽略剪切板监听
            }
        }

        ~ClipboardMonitor()
        {
            Dispose();
        }

        public void Dispose()
        {
            // After the first call _source is null, so repeated calls and the later finalizer do
            // nothing.
            if (_source == null)
            {
                return;
            }
            RemoveClipboardFormatListener(_source.Handle);
            _source.Dispose();
            _source = null;
            GC.SuppressFinalize(this);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_CLIPBOARDUPDATE)
            {
                ClipboardChanged?.Invoke(this, EventArgs.Empty);
            }

            // Returning zero without setting handled lets every message continue to default
            // processing.
            return IntPtr.Zero;
        }


    }
}
