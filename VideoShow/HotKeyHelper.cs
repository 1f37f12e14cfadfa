/*
 * Registers system-wide keyboard shortcuts on a WPF window's native handle and runs a stored
 * callback when Windows posts the matching hotkey message. Regist hooks each window's message
 * procedure once, gives the shortcut a fresh id, registers it with user32 and maps that id to its
 * action, which WndProc later looks up. The window's native handle must already exist, because
 * Regist reads it at call time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;

namespace VideoShow
{
    /// <summary>
    /// 快捷键修饰符。可以进行按位或操作
    /// </summary>
    internal enum HotkeyModifiers
    {
        /// <summary>
        /// These values are the RegisterHotKey flag bits, so they combine with bitwise OR:
        /// MOD_CONTROL | MOD_SHIFT gives 0x0006.
        /// </summary>
        MOD_ALT = 0x0001,       //ALT   
        MOD_CONTROL = 0x0002,       //CTRL   
        MOD_SHIFT = 0x0004,       //SHIFT   
        MOD_WIN = 0x0008,       //WINDOWS   
    }

    /// <summary>
    /// 全局快捷键：在窗口句柄上注册，收到 WM_HOTKEY 时执行对应动作
    /// </summary>
    internal static class Hotkey
    {
        private const int WM_HOTKEY = 0x0312;
        private static readonly Dictionary<int, Action> actions = new Dictionary<int, Action>();
        /// <summary>
        /// Holds the windows that already carry the hook, so registering a second key on the same
        /// window does not add WndProc twice.
        /// </summary>
        private static readonly HashSet<IntPtr> hookedWindows = new HashSet<IntPtr>();
        /// <summary>
        /// Each registration takes the next id: the first gets 0xA000, the second 0xA001.
        /// </summary>
        private static int nextId = 0xA000;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        public static void Regist(Window window, HotkeyModifiers modifiers, Key key, Action action)
        {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            if (hookedWindows.Add(hwnd))
            {
                HwndSource.FromHwnd(hwnd).AddHook(WndProc);
            }
            int id = nextId++;
            // The WPF Key is converted to a Win32 virtual-key code; a failed registration throws
            // with the last Win32 error.
            if (!RegisterHotKey(hwnd, id, (uint)modifiers, (uint)KeyInterop.VirtualKeyFromKey(key)))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            // The action is stored only after registration succeeds, so a failure leaves no
            // mapping behind, although its id is still used up.
            actions[id] = action;
        }

        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // wParam carries the hotkey id; other messages and unknown ids stay unhandled, so
            // other hooks still see them.
            if (msg == WM_HOTKEY && actions.TryGetValue(wParam.ToInt32(), out Action action))
            {
                action();
                handled = true;
            }
            return IntPtr.Zero;
        }
    }
}
