/*
 * Wraps a set of Win32 calls so that one managed API works on both Windows CE and desktop Windows.
 * Each public method checks Environment.OSVersion.Platform and forwards to the import from
 * coredll.dll or port.dll on CE, or to the one from user32.dll or kernel32.dll elsewhere. A
 * DllImport is bound only when it is first called, so these wrappers never touch the other
 * platform's library. The class holds no state and cannot be instantiated, so callers use the
 * static wrappers directly. On CE the console title wrappers catch native failures and report them
 * through TApplication.ErrorMessage.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;

namespace DravoTix
{
    /// <summary>
    /// Класс для работы с Native методами
    /// </summary>
    public class NativeMethods
    {
        #region Imports

        #region DLL PPC

        /// <summary>
        /// Imports for Windows CE; the wrappers below call them only after confirming that the
        /// platform is WinCE.
        /// </summary>
        const string DLL_PPC = "coredll.dll";//Общая dll для PPC
        const string DLL2_PPC = "port.dll";//Плохо документированная dll для PPC

        /// <summary>
        /// SetLastError lets a caller read the native error code with Marshal.GetLastWin32Error
        /// right after a failed call.
        /// </summary>
        [DllImport(DLL_PPC, EntryPoint = "SipShowIM", SetLastError = true)]
        private static extern int SipShowIM(int flag);

        [DllImport(DLL_PPC, EntryPoint = "MessageBeep", SetLastError = true)]
        private static extern Boolean MessageBeep_PPC(uint uType);

        [DllImport(DLL_PPC, EntryPoint = "MessageBoxW", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int MessageBox_PPC(IntPtr hWnd, String lpText, String lpCaption, uint uparam);

        [DllImport(DLL_PPC, EntryPoint = "FindWindowW", SetLastError = true)]
        private static extern IntPtr FindWindow_PPC(String clname, String lpWindowName);

        /// <summary>
        /// The title is exchanged as a raw byte buffer rather than a string, so the wrappers below
        /// do the UTF-16 encoding and decoding themselves.
        /// </summary>
        [DllImport(DLL2_PPC, EntryPoint = "GetConsoleTitleW", SetLastError = true)]
        private static extern int GetConsoleTitle_PPC(Byte[] lpConsoleTitle, int nSize);

        [DllImport(DLL2_PPC, EntryPoint = "SetConsoleTitleW", SetLastError = true)]
        private static extern bool SetConsoleTitle_PPC(Byte[] lpConsoleTitle);

        /// <summary>
        /// The CE and desktop CreateProcess imports share one signature, so the internal wrapper
        /// can forward its arguments unchanged to either one.
        /// </summary>
        [DllImport(DLL_PPC, EntryPoint = "CreateProcess", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CreateProcess_PPC(string lpApplicationName, string lpCommandLine, ref SECURITY_ATTRIBUTES lpProcessAttributes, ref SECURITY_ATTRIBUTES lpThreadAttributes, bool bInheritHandles, EPrioritet dwCreationFlags, IntPtr lpEnvironment, string lpCurrentDirectory, [In] ref STARTUPINFO lpStartupInfo, out PROCESS_INFORMATION lpProcessInformation);

        #endregion

        #region DLL PC

        /// <summary>
        /// Desktop imports, used whenever the platform is anything other than WinCE.
        /// </summary>
        const string DLL_PC = "kernel32.dll";//Кернел запускаемого файла
        const string DLL2_PC = "user32.dll";//Для работы с окнами

        [DllImport(DLL2_PC, EntryPoint = "MessageBeep", SetLastError = true)]
        private static extern Boolean MessageBeep_PC(uint uType);

        [DllImport(DLL2_PC, EntryPoint = "Beep", SetLastError = true)]
        private static extern Boolean Beep(uint dwFreq, uint dwDuration);

        [DllImport(DLL2_PC, EntryPoint = "MessageBoxW", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int MessageBox_PC(IntPtr hWnd, String lpText, String lpCaption, uint uparam);

        [DllImport(DLL2_PC, EntryPoint = "FindWindowW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr FindWindow_PC(String clname, String lpWindowName);

        [DllImport(DLL2_PC, EntryPoint = "GetWindowText", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int GetWindowText_PC(IntPtr hWnd, out StringBuilder lpString, int nMaxCount);

        [DllImport(DLL2_PC, EntryPoint = "GetWindowTextLength", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int GetWindowTextLength_PC(IntPtr hWnd);

        [DllImport(DLL_PC, EntryPoint = "GetConsoleTitleW", SetLastError = true)]
        private static extern int GetConsoleTitle_PC(Byte[] lpConsoleTitle, int nSize);

        [DllImport(DLL_PC, EntryPoint = "SetConsoleTitleW", SetLastError = true)]
        private static extern bool SetConsoleTitle_PC(Byte[] lpConsoleTitle);

        [DllImport(DLL_PC, EntryPoint = "CreateProcess", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CreateProcess_PC(string lpApplicationName, string lpCommandLine, ref SECURITY_ATTRIBUTES lpProcessAttributes, ref SECURITY_ATTRIBUTES lpThreadAttributes, bool bInheritHandles, EPrioritet dwCreationFlags, IntPtr lpEnvironment, string lpCurrentDirectory, [In] ref STARTUPINFO lpStartupInfo, out PROCESS_INFORMATION lpProcessInformation);
        #endregion

        #endregion

        /// <summary>
        /// Private constructor: every member is static, so no instance is needed.
        /// </summary>
        private NativeMethods()
        { }

        /// <summary>
        /// Показать - скрыть клавиатуру
        /// </summary>
        /// <param name="show">True - показать клавиатуру</param>
        /// <returns>Ноль - в случае успеха</returns>
        public static int ShowKeyBoard(bool show)
        {
            // Off Windows CE no native call is made and -1 is returned, which differs from the
            // zero that signals success.
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
                if (show)
                    return SipShowIM(1);
                else return SipShowIM(0);
            else return -1;
        }

        #region Методы-утилиты

        /// <summary>
        /// Брякает средство сигнализации по умолчанию
        /// </summary>
        public static bool Beep() { return Beep(0x00000000); }

        /// <summary>
        /// Брякает указанное средство сигнализации
        /// </summary>
        /// <param name="uType">Средство сигнализации</param>
        public static bool Beep(uint uType)
        {
            // MessageBeep takes a sound type; the parameterless overload passes 0, the same value
            // as MB_OK.
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
                return MessageBeep_PPC(uType);
            else return MessageBeep_PC(uType);
        }

        #endregion

        #region Методы для работы с сообщениями

        /// <summary>
        /// Вывод окна с сообщением
        /// </summary>
        /// <param name="lpText">Текст сообщения</param>
        public static int MessageBox(string lpText)
        {
            // With no owner window and style MB_OK the box has an OK button only.
            return MessageBox(IntPtr.Zero, lpText, DEF_TITLE, MB_OK);
        }

        /// <summary>
        /// Вывод окна с сообщением
        /// </summary>
        /// <param name="lpText">Текст сообщения</param>
        /// <param name="lpCaption">Заголовок окна с сообщением</param>
        public static int MessageBox(string lpText, string lpCaption)
        {
            // The caption replaces DEF_TITLE; the result is the native MessageBox return value,
            // which identifies the button that was pressed.
            return MessageBox(IntPtr.Zero, lpText, lpCaption, MB_OK);
        }

        /// <summary>
        /// Вывод окна с сообщением
        /// </summary>
        /// <param name="hWnd">Хендл родительского окна</param>
        /// <param name="lpText">Текст сообщения</param>
        /// <param name="lpCaption">Заголовок окна с сообщением</param>
        /// <param name="uparam">Параметры окна</param>
        public static int MessageBox(IntPtr hWnd, string lpText, string lpCaption, uint uparam)
        {
            // hWnd may be IntPtr.Zero for a box with no owner; uparam carries style flags such as
            // MB_OK or MB_ICONERROR, combined with a bitwise OR.
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
                return MessageBox_PPC(hWnd, lpText, lpCaption, uparam);
            else return MessageBox_PC(hWnd, lpText, lpCaption, uparam);
        }

        #endregion

        /// <summary>
        /// Default caption used by the one-argument MessageBox overload.
        /// </summary>
        public const string DEF_TITLE = "DravoTix Application";
        public const uint MB_OK = 0x00000000;
        /// <summary>
        /// Style flags for uparam: MB_OK | MB_ICONERROR gives 0x10, an OK box with an error icon.
        /// </summary>
        public const uint MB_ICONERROR = 0x00000010;

        /// <summary>
        /// Получить хендл окна по его классу и имени
        /// </summary>
        /// <param name="winClass">Класс окна</param>
        /// <param name="windowName">Имя окна</param>
        /// <returns>Хендл найденного окна или ноль</returns>
        public static IntPtr FindWindow(string winClass, string windowName)
        {
            // Looks the window up once without waiting, so the result is IntPtr.Zero when no
            // window matches.
            return FindWindow(winClass, windowName, false);
        }

        /// <summary>
        /// Получить хендл окна по его классу и имени
        /// </summary>
        /// <param name="winClass">Класс окна</param>
        /// <param name="windowName">Имя окна</param>
        /// <param name="wait">Если истина, то метод будет выполняться пока окно не будет получено</param>
        /// <returns>Хендл найденного окна или ноль</returns>
        public static IntPtr FindWindow(string winClass, string windowName, bool wait)
        {
            // Both branches run the same polling loop and differ only in which import they call.
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                IntPtr h = FindWindow_PPC(winClass, windowName);
                // With wait set, the loop has no limit on attempts, so the calling thread blocks
                // until a matching window exists. A window that appears 1.2 s after the first try
                // is found by the fourth call, at 1.5 s.
                while ((wait) && (h == IntPtr.Zero))
                {
                    // Half a second between lookups keeps the loop from spinning the CPU.
                    Thread.Sleep(500);
                    h = FindWindow_PPC(winClass, windowName);
                }
                return h;
            }
            else
            {
                IntPtr h = FindWindow_PC(winClass, windowName);
                while ((wait) && (h == IntPtr.Zero))
                {
                    Thread.Sleep(500);
                    h = FindWindow_PC(winClass, windowName);
                }
                return h;
            }
        }

        public static int GetConsoleTitle(out string lpConsoleTitle)
        {
            // The buffer holds the 512 UTF-16 characters announced to the native call.
            const int MAX_TITLE_LEN = 512;
            // Two bytes per UTF-16 character, so 512 characters need 1024 bytes.
            Byte[] buffer = new Byte[MAX_TITLE_LEN * 2];
            int len = 0;
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                try
                {
                    // Only the CE call is guarded: an exception there is reported and leaves len
                    // at 0, while on the desktop an exception reaches the caller.
                    len = GetConsoleTitle_PPC(buffer, MAX_TITLE_LEN);
                }
                catch (Exception e)
                {
                    TApplication.ErrorMessage(e);
                }
            }
            else len = GetConsoleTitle_PC(buffer, MAX_TITLE_LEN);
            // A result below 1 yields an empty title. Otherwise len counts characters, so len * 2
            // bytes are decoded: a title of "Abc" returns 3 and decodes 6 bytes.
            if (len < 1) lpConsoleTitle = "";
            else
                lpConsoleTitle = System.Text.Encoding.Unicode.GetString(buffer, 0, len * 2);
            // The returned count equals the decoded title's length, or is the native result when
            // that is below 1.
            return len;
        }

        public static bool SetConsoleTitle(string lpConsoleTitle)
        {
            // Concatenating a null title with "\0" yields just the terminator, so null sets an
            // empty title.
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
                try
                {
                    // The string is passed as raw UTF-16 bytes with a terminating zero.
                    return SetConsoleTitle_PPC(System.Text.Encoding.Unicode.GetBytes(lpConsoleTitle + "\0"));
                }
                catch (Exception e)
                {
                    // On CE a native failure becomes an error message and a false result; the
                    // desktop branch lets exceptions propagate.
                    TApplication.ErrorMessage(e);
                    return false;
                }
            else return SetConsoleTitle_PC(System.Text.Encoding.Unicode.GetBytes(lpConsoleTitle + "\0"));
        }

        /// <summary>
        /// Pass-through: the ref structures are forwarded by reference, and whichever import runs
        /// fills lpProcessInformation.
        /// </summary>
        internal static bool CreateProcess(string lpApplicationName, string lpCommandLine, ref SECURITY_ATTRIBUTES lpProcessAttributes, ref SECURITY_ATTRIBUTES lpThreadAttributes, bool bInheritHandles, EPrioritet dwCreationFlags, IntPtr lpEnvironment, string lpCurrentDirectory, [In] ref STARTUPINFO lpStartupInfo, out PROCESS_INFORMATION lpProcessInformation)
        {
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
                return CreateProcess_PPC(lpApplicationName, lpCommandLine, ref lpProcessAttributes, ref lpThreadAttributes, bInheritHandles, dwCreationFlags, lpEnvironment, lpCurrentDirectory, ref lpStartupInfo, out lpProcessInformation);
            else return CreateProcess_PC(lpApplicationName, lpCommandLine, ref lpProcessAttributes, ref lpThreadAttributes, bInheritHandles, dwCreationFlags, lpEnvironment, lpCurrentDirectory, ref lpStartupInfo, out lpProcessInformation);
        }
    }
}
