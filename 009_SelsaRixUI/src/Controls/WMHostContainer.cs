/*
 * Embeds another native window inside this control by reparenting its handle with the Win32
 * SetParent call, and keeps it sized to the control. Resize events restart a 5 ms WinForms timer,
 * so the child is resized once after the resizing stops rather than on every event.
 */
using System;
using System.Windows.Forms;

namespace SelsaRix.UI.Controls
{
    public partial class WMHostContainer : UserControl
    {
        /// <summary>
        /// SWP_SHOWWINDOW displays the window. SWP_NOACTIVATE moves it without activating it.
        /// </summary>
        public static readonly int SWP_SHOWWINDOW = 0x0040;
        public static readonly int SWP_NOACTIVATE = 0x0010;

        private readonly Timer timerDelayedResize;
        private IntPtr workspaceManagerHandle;

        public WMHostContainer()
        {
            timerDelayedResize = new Timer()
            {
                Interval = 5
            };

            timerDelayedResize.Tick += OnDelayedResize;
            
            InitializeComponent();
        }

        public void DetachChild()
        {
            if (workspaceManagerHandle != IntPtr.Zero)
            {
                // A null parent makes the desktop the window's parent again. The handle is cleared
                // so later timer ticks skip resizing.
                SetParent(workspaceManagerHandle, IntPtr.Zero);
                workspaceManagerHandle = IntPtr.Zero;
            }
        }

        public void InsertChild(IntPtr child)
        {
            workspaceManagerHandle = child;
            // Reading Handle creates this control's window if it does not exist yet. A
            // hWndInsertAfter of 0 is HWND_TOP.
            SetParent(workspaceManagerHandle, Handle);
            SetWindowPos(workspaceManagerHandle, 0, 0, 0, Width, Height, SWP_SHOWWINDOW);
        }

        private void OnDelayedResize(object sender, EventArgs e)
        {
            // Stopping on the first tick turns the timer into a one-shot delay.
            timerDelayedResize.Stop();
            if (workspaceManagerHandle != IntPtr.Zero)
            {
                SetWindowPos(workspaceManagerHandle, 0, 0, 0, Width, Height, SWP_NOACTIVATE);
            }
        }

        private void OnWMHostContainerResize(object sender, EventArgs e)
        {
            // Stop followed by Start resets the countdown on each resize event.
            timerDelayedResize.Stop();
            timerDelayedResize.Start();
        }

        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int x, int Y, int cx, int cy, int wFlags);
    }
}
