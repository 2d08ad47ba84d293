/*
 * Turns title-bar parts of a WPF window on and off through an attached ControlBoxes value and
 * Win32 calls on the window's handle. Changing the value runs controlBoxesChanged, which waits for
 * Loaded when needed and then has updateStyleOfWindow rewrite the style bits through updateFlags,
 * which also deletes the matching system-menu entries. RemoveIcon is a separate public call that
 * reads the same attached value and, when Icon is absent, clears the window icons and sets the
 * dialog-modal frame. Each style write is followed by SetWindowPos with SWP_FRAMECHANGED so
 * Windows redraws the non-client area.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Drawing;

namespace Garlatix
{
    ///<summary>
    ///<para>タイトルバーのUIのオンオフを切り替える</para>
    ///<para>controlBoxes プロパティをウィンドウにセットすればウィンドウにバインドできる</para>
    ///</summary>
    static public class CaptionBoxesHelper
    {
        /// <summary>
        /// System-menu command identifiers; with MF_BYCOMMAND, RemoveMenu finds each item by these
        /// IDs rather than by position, so the menu's order does not matter.
        /// </summary>
        const int MF_BYCOMMAND = 0x00000000;
        const int SC_CLOSE = 0xF060;
        const int SC_MOVE = 0xF010;
        const int SC_MAXIMIZE = 0xF030;
        const int SC_MINIMIZE = 0xF020;
        const int SC_SIZE = 0xF000;
        const int SC_RESTORE = 0xF120;


        //これが ControlBoxes プロパティ
        public static readonly DependencyProperty ControlBoxesProperty = DependencyProperty.RegisterAttached(
            "ControlBoxes",
            typeof(ControlBoxes),
            typeof(CaptionBoxesHelper),
            new PropertyMetadata(ControlBoxes.All, controlBoxesChanged));

        /// <summary>
        /// Style bits written at index GWL_STYLE (-16) and the dialog-modal frame bit at
        /// GWL_EXSTYLE (-20); the SWP_ values keep SetWindowPos from moving, resizing or reordering
        /// the window while it applies the frame change.
        /// </summary>
        const uint WS_SYSMENU = 0x00080000;
        const uint WS_MINIMIZEBOX = 0x00020000;
        const uint WS_MAXIMIZEBOX = 0x00010000;
        const uint WS_EX_DLGMODALFRAME = 0x00000001;
        const uint SWP_NOSIZE = 0x0001;
        const uint SWP_NOMOVE = 0x0002;
        const uint SWP_NOZORDER = 0x0004;
        const uint SWP_NOACTIVATE = 0x0010;
        const uint SWP_FRAMECHANGED = 0x0020;
        const uint WM_SETICON = 0x0080;
        private const int MF_BYPOSITION = 0x400;
        private const int GWL_EXSTYLE = -20;
        private const int GWL_STYLE = -16;


        [DllImport("user32", EntryPoint = "GetWindowLong")]
        private static extern uint GetWindowLong(IntPtr hWnd, int index);

        [DllImport("user32", EntryPoint = "SetWindowLong")]
        private static extern uint SetWindowLong(IntPtr hWnd, int index, uint dwLong);

        [DllImport("user32", EntryPoint = "SetWindowPos")]
        private static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int width, int height, uint flags);

        [DllImport("user32", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("User32")]
        private static extern int RemoveMenu(IntPtr hMenu, int nPosition, int wFlags);

        [DllImport("User32")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("User32")]
        private static extern int GetMenuItemCount(IntPtr hWnd);

        public static void SetControlBoxes(DependencyObject dp, ControlBoxes value)
        {
            dp.SetValue(ControlBoxesProperty, value);

        }
        public static ControlBoxes GetControlBoxes(DependencyObject dp)
        {
            return (ControlBoxes)dp.GetValue(ControlBoxesProperty);
        }

        /// <summary>
        /// Only Window targets are affected; on any other object the value is stored and ignored.
        /// The callback runs only when the effective value changes, so setting All on a window
        /// still holding the default All does nothing.
        /// </summary>
        private static void controlBoxesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Window window = o as Window;
            if (window == null)
            {
                return;
            }

            ControlBoxes controlBoxes = (ControlBoxes)e.NewValue;

            // Before Loaded the update is deferred; each change made before loading adds its own
            // handler capturing that value, and the handlers run in subscription order, so the
            // last value is applied last.
            if (!window.IsLoaded)
            {

                window.Loaded += (sender, ea) =>
                {
                    updateStyleOfWindow(controlBoxes, window);
                };


                return;
            }

            updateStyleOfWindow(controlBoxes, window);
        }

        private static void updateStyleOfWindow(ControlBoxes cb, Window window)
        {
            // The current style is read and only the caption bits are changed, so unrelated bits
            // such as the border survive the write.
            IntPtr handleWindow = new WindowInteropHelper(window).Handle;

            uint flagsOnlyWindow = GetWindowLong(handleWindow, GWL_STYLE);

            uint newWindowFlags = updateFlags(handleWindow, cb, flagsOnlyWindow);
            _ = SetWindowLong(handleWindow, GWL_STYLE, newWindowFlags);
            // The caption buttons are redrawn with the new style.
            SetWindowPos(handleWindow, IntPtr.Zero, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_NOZORDER | SWP_FRAMECHANGED);
        }

        public static void RemoveIcon(Window window)
        {
            // WindowInteropHelper.Handle is IntPtr.Zero until the native window exists, so this
            // has to be called after the window's source has been created.
            IntPtr handleWindow = new WindowInteropHelper(window).Handle;

            ControlBoxes controlBoxes = GetControlBoxes(window);

            uint flags_ex = GetWindowLong(handleWindow, GWL_EXSTYLE);

            uint newFlags = updateFlagsEx(controlBoxes, flags_ex);

            // The dialog frame alone leaves an assigned icon showing, so the big (1) and small (0)
            // icons are cleared too.
            if (!controlBoxes.HasFlag(ControlBoxes.Icon))
            {
                SendMessage(handleWindow, WM_SETICON, new IntPtr(1), IntPtr.Zero);
                SendMessage(handleWindow, WM_SETICON, IntPtr.Zero, IntPtr.Zero);
            }

            if (flags_ex != newFlags)
            {
                _ = SetWindowLong(handleWindow, GWL_EXSTYLE, newFlags);
            }
            if (flags_ex != newFlags)
            {
                SetWindowPos(handleWindow, IntPtr.Zero, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_NOZORDER | SWP_FRAMECHANGED);
            }
        }

        private static uint updateFlags(IntPtr hWnd, ControlBoxes cb, uint flags)
        {
            // bRevert false returns the window's own copy of the system menu, so removals affect
            // only this window. Setting a flag again restores only the style bit; menu entries
            // removed by an earlier call are not added back here.
            IntPtr HMENU = GetSystemMenu(hWnd, false);

            if (cb.HasFlag(ControlBoxes.Minimize))
            {
                flags |= WS_MINIMIZEBOX;
            }
            else
            {
                flags &= ~WS_MINIMIZEBOX;
                _ = RemoveMenu(HMENU, SC_MINIMIZE, MF_BYCOMMAND);
            }

            if (cb.HasFlag(ControlBoxes.Maximize))
            {
                flags |= WS_MAXIMIZEBOX;
            }
            else
            {
                // Restore goes together with Maximize, so neither command remains in the system
                // menu.
                flags &= ~WS_MAXIMIZEBOX;
                _ = RemoveMenu(HMENU, SC_MAXIMIZE, MF_BYCOMMAND);
                _ = RemoveMenu(HMENU, SC_RESTORE, MF_BYCOMMAND);
            }

            if (cb.HasFlag(ControlBoxes.Control))
            {
                flags |= WS_SYSMENU;
            }
            else
            {
                flags &= ~WS_SYSMENU;
                _ = RemoveMenu(HMENU, SC_CLOSE, MF_BYCOMMAND);
            }

            // Resize has no style bit here; only the Size menu entry is removed.
            if (!cb.HasFlag(ControlBoxes.Resize))
            {
                _ = RemoveMenu(HMENU, SC_SIZE, MF_BYCOMMAND);
            }

            return flags;
        }
        /// <summary>
        /// The logic is inverted: the dialog-modal frame is set when Icon is absent and cleared
        /// when it is present.
        /// </summary>
        private static uint updateFlagsEx(ControlBoxes cb, uint flags)
        {
            if (cb.HasFlag(ControlBoxes.Icon))
            {
                flags &= ~WS_EX_DLGMODALFRAME;
            }
            else
            {
                flags |= WS_EX_DLGMODALFRAME;
            }
            return flags;
        }
    }

}
