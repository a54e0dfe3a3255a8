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
        public static extern bool ShowWindow(int hWnd, int nCmdShow);

        /// <summary>
        /// Поиск окна.
        /// </summary>
        /// <param name="lpClassName">Класс окна.</param>
        /// <param name="lpWindowName">Заголовок окна.</param>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        public static extern IntPtr SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Asynchronously shows a Window on the specified Hwnd.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool ShowWindowAsync(int hWnd, int nCmdShow);

        /// <summary>
        /// Determines if a window is iconised.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool IsIconic(IntPtr hWnd);

        /// <summary>
        /// Open an icon.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool OpenIcon(IntPtr hWnd);

        /// <summary>
        /// Опрашивает окно о нужном состоянии.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Определяет идентификаторы окон дочерних окон.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr FindWindowEx(IntPtr hWndParent, IntPtr hWndChildAfter, string lpszClass, string lpszWindow);

        /// <summary>
        /// Определяет идентификацию процесса, который создал окно.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);

        /// <summary>
        /// Присвоить стиль окну.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int SetWindowLong(int hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Считывает стиль окна.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int GetWindowLong(int hWnd, int nIndex);

        /// <summary>
        /// Считывает текст окна.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        /// <summary>
        /// Определяет длину текста в строке окна (если окно содержит строку).
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int GetWindowTextLength(IntPtr hWnd);

        /// <summary>
        /// Определяет сообщение, которое гарантированно уникально в
        /// системе, и регистрирует.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int RegisterWindowMessage(string lpString);

        /// <summary>
        /// Посылает сообщения в очередь сообщений потока для
        /// этого указанного в окне и возвращает без ожидания потока, чтобы обработать сообщение.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool PostMessage(IntPtr hWnd, int Msg,
            IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Посылает сообщение окну и ожидает его обработки.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd,
                                         int Msg, IntPtr wParam, IntPtr lParam);
#endregion
    }
}
