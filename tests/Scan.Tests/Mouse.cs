/*
 * Synthesises left-button input by building window messages and passing each one to the control's
 * protected WndProc through reflection, then pumping the queue. Drag sends a press, moves to the
 * midpoint and to the end, then a release. DoubleClick sends a full click, then the double-click
 * message and a second release.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Scan.Tests
{
    /// <summary>
    /// Sends mouse messages to a control's window procedure, so that Windows Forms raises its
    /// mouse events in the platform's own order.
    /// </summary>
    internal static class Mouse
    {
        private const int Move = 0x200;
        private const int LeftDown = 0x201;
        private const int LeftUp = 0x202;
        private const int LeftDoubleClick = 0x203;

        private static readonly MethodInfo WndProc = typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);

        public static void Drag(Control control, Point from, Point to)
        {
            Send(control, LeftDown, from, 1);
            Send(control, Move, new Point((from.X + to.X) / 2, (from.Y + to.Y) / 2), 1);
            Send(control, Move, to, 1);
            Send(control, LeftUp, to, 0);
        }

        public static void Click(Control control, Point point)
        {
            Send(control, LeftDown, point, 1);
            Send(control, LeftUp, point, 0);
        }

        public static void DoubleClick(Control control, Point point)
        {
            Click(control, point);
            Send(control, LeftDoubleClick, point, 1);
            Send(control, LeftUp, point, 0);
        }

        private static void Send(Control control, int message, Point point, int buttons)
        {
            // lParam packs y into the high 16 bits and x into the low ones, so coordinates must be
            // non-negative and below 65536. A wParam of 1 marks the left button as held.
            object[] args = { Message.Create(control.Handle, message, (IntPtr)buttons, (IntPtr)((point.Y << 16) | point.X)) };
            WndProc.Invoke(control, args);
            Application.DoEvents();
        }
    }
}
