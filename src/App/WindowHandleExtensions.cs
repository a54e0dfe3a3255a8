/*
 * Wraps the native window handle behind a WPF visual as a Windows Forms IWin32Window.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Forms;

namespace App
{
    /// <summary>
    /// The visual must currently be hosted in an HwndSource; otherwise the as cast yields null and
    /// reading Handle throws a NullReferenceException.
    /// </summary>
    internal static class WindowHandleExtensions
    {
        //Получение ХЭндла зависимости вида
        internal static System.Windows.Forms.IWin32Window ToWin32Window(this Visual visual) 
            => new Win32WindowHandle((PresentationSource.FromVisual(visual) as HwndSource).Handle);

        //Зависимость вида
        private class Win32WindowHandle : System.Windows.Forms.IWin32Window
        {
            private readonly IntPtr _handle;
            public Win32WindowHandle(IntPtr handle)
            {
                _handle = handle;
            }

            IntPtr System.Windows.Forms.IWin32Window.Handle => _handle;
        }
    }
}
