namespace App
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;
    internal class NativeWindowMethods
    {
        public static readonly int ShowMeMessageId = RegisterWindowMessage("WM_SHOWME_PA");

        // constants. mostly mapped from winuser.h
        public const int SW_HIDE = 0; // SW_HIDE Hides the window and activates another window.

        public const int SW_SHOWNORMAL = 1; // SW_SHOWNORMAL Activates and displays a window.

        public const int SW_SHOWMAXIMIZED = 3; // SW_SHOWMAXIMIZED Activates the window and displays it as a maximized window.

        public const int SW_SHOW = 5; // SW_SHOW Activates the window and displays it in its current size and position.

        public const int SW_RESTORE = 9; // SW_RESTORE Activates and displays the window.


        public const int WsExAppWindow = 0x00040000; // WS_EX_APPWINDOW Forces a top-level window onto the taskbar

        public const int GwlExStyle = -20; // GWL_EXSTYLE

        public const int WsExToolWindow = 0x00000080; // WS_EX_TOOLWINDOW

        public const int LowWordMask = 0x0000FFFF; // low word mask
#region Внешние запросы
        /// <summary>
        /// Отображение окна.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool ShowWindow(int p0, int p1);

        /// <summary>
        /// Поиск окна.
        /// </summary>
        /// <param name="p0">Класс окна.</param>
        /// <param name="p1">Заголовок окна.</param>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string p0, string p1);

        [DllImport("user32.dll")]
        public static extern IntPtr SetForegroundWindow(IntPtr p0);

        /// <summary>
        /// Asynchronously shows a Window on the specified Hwnd.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool ShowWindowAsync(int p0, int p1);

        /// <summary>
        /// Determines if a window is iconised.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool IsIconic(IntPtr p0);

        /// <summary>
        /// Open an icon.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool OpenIcon(IntPtr p0);

        /// <summary>
        /// Опрашивает окно о нужном состоянии.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int ShowWindow(IntPtr p0, int p1);

        /// <summary>
        /// Определяет идентификаторы окон дочерних окон.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr FindWindowEx(IntPtr p0, IntPtr p1, string p2, string p3);

        /// <summary>
        /// Определяет идентификацию процесса, который создал окно.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int GetWindowThreadProcessId(IntPtr p0, out int p1);

        /// <summary>
        /// Присвоить стиль окну.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int SetWindowLong(int p0, int p1, int p2);

        /// <summary>
        /// Считывает стиль окна.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int GetWindowLong(int p0, int p1);

        /// <summary>
        /// Считывает текст окна.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int GetWindowText(IntPtr p0, StringBuilder p1, int p2);

        /// <summary>
        /// Определяет длину текста в строке окна (если окно содержит строку).
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int GetWindowTextLength(IntPtr p0);

        /// <summary>
        /// Определяет сообщение, которое гарантированно уникально в
        /// системе, и регистрирует.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int RegisterWindowMessage(string p0);

        /// <summary>
        /// Посылает сообщения в очередь сообщений потока для
        /// этого указанного в окне и возвращает без ожидания потока, чтобы обработать сообщение.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool PostMessage(IntPtr p0, int p1,
            IntPtr p2, IntPtr p3);

        /// <summary>
        /// Посылает сообщение окну и ожидает его обработки.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr p0,
                                         int p1, IntPtr p2, IntPtr p3);
#endregion
    }
}
