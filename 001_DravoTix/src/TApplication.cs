/*
 * Gives a program static helpers for the process it runs in, plus a small console helper.
 * TApplication keeps the path, directory and file name of an assembly in shared static fields. The
 * static constructor fills them, and InitFilePath, ShowMessage and IsAlreadyRun can refill them
 * from the calling assembly. Those fields feed message captions and a config file next to the
 * program, which stores the GUID naming a single-instance mutex. TConplus reads and writes console
 * lines, turning typed text into numbers with a fallback value and an error line on bad input.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using DravoTix.Threading;
using System.IO;

using System.Globalization;
using System.Threading;
using System.Reflection;      //TApplication
using System.Runtime.Remoting.Services;
using System.ComponentModel;

namespace DravoTix
{
    /// <summary>
    /// Работа с приложением
    /// </summary>
    public class TApplication
    {
        /// <summary>
        /// Win32 error code that CreateMutex leaves when a mutex with the requested name already
        /// existed.
        /// </summary>
        private const int ERROR_ALREADY_EXISTS = 183;
        private const uint MB_ICONINFORMATION = 0x00000040;
        /// <summary>
        /// Thread that triggered the static constructor; Exit hands this thread, not the calling
        /// one, to ThreadEx.Abort.
        /// </summary>
        static Thread t_current;
        /// <summary>
        /// Directory with trailing separator, full path and file name from the last _InitFilePath
        /// call. They are shared by every caller, so each refill replaces what ExePath, ExeName and
        /// ExeFullPath report.
        /// </summary>
        static string ap_path;         //TApplication
        static string ap_fullpath;     //TApplication
        static string ap_exename;      //TApplication

        /// <summary>
        /// Runs once, before first use of the class, so the getters never see unfilled fields.
        /// </summary>
        static TApplication()
        {
            t_current = Thread.CurrentThread;
            InitFilePath();
        }

        private TApplication() { }

        /// <summary>
        /// An exception from ThreadEx.Abort is printed, and the method then blocks on
        /// Console.ReadLine until a line is entered.
        /// </summary>
        public static void Exit()
        {
            try
            {
                ThreadEx.Abort(t_current);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                System.Console.ReadLine();
            }
        }


        public static void ShowMessage(string Text)
        {
            // Re-reads the path of the assembly calling ShowMessage, so the caption shows that
            // program's file name rather than this library's. A call from this library keeps the
            // path already read.
            Assembly caller = Assembly.GetCallingAssembly();
            if (caller != Assembly.GetExecutingAssembly()) _InitFilePath(caller.GetName().CodeBase);
            // The refill also changes ExePath, ExeName and ExeFullPath for every later reader;
            // with tool.exe as caller the caption reads "DravoTix Application - tool.exe".
            NativeMethods.MessageBox(Text, "DravoTix Application - " + ap_exename);
        }
        /// <summary>
        /// A null argument throws at ToString before any box is shown.
        /// </summary>
        public static void ShowMessage(object Text)
        {
            ShowMessage(Text.ToString());
        }
        public static void ShowMessage(int Text)
        {
            ShowMessage(Text.ToString());
        }
        public static void ShowMessage(double Text)
        {
            ShowMessage(Text.ToString());
        }
        public static void ShowMessage(uint Text)
        {
            ShowMessage(Text.ToString());
        }
        public static void ShowMessage(char Text)
        {
            ShowMessage(Text.ToString());
        }
        public static void ShowMessage(char[] Text)
        {
            string str = "";
            foreach (char c in Text) str += c;
            ShowMessage(str);
        }
        /// <summary>
        /// Formatting uses the current culture, so {0} with 1.5 shows "1,5" under a comma-decimal
        /// culture. With exactly two string arguments C# picks the (Text, Title) overload instead,
        /// and the second string becomes the caption.
        /// </summary>
        public static void ShowMessage(string format, params object[] obj)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(CultureInfo.CurrentCulture, format, obj);
            ShowMessage(sb.ToString());
        }
        public static void ShowMessage(string Text, string Title)
        {
            NativeMethods.MessageBox(Text, Title);
        }

        public static void ShowAst(string Text)
        {
            NativeMethods.MessageBox(IntPtr.Zero, Text, "DravoTix Application", MB_ICONINFORMATION);
        }
        public static void ShowInf(string Text)
        {
            ShowInf(Text, "DravoTix Application");
        }
        public static void ShowInf(string Text, string Title)
        {
            NativeMethods.MessageBox(IntPtr.Zero, Text, Title, MB_ICONINFORMATION);
        }
        public static void ErrorMessage(string Text)
        {
            NativeMethods.MessageBox(IntPtr.Zero, Text, "DravoTix Application", NativeMethods.MB_OK | NativeMethods.MB_ICONERROR);
        }
        /// <summary>
        /// Exception.ToString puts the type, message and stack trace into the box.
        /// </summary>
        public static void ErrorMessage(System.Exception ex)
        {
            NativeMethods.MessageBox(IntPtr.Zero, ex.ToString(), "DravoTix Application", NativeMethods.MB_OK | NativeMethods.MB_ICONERROR);
        }

        /// <summary>
        /// The config name is the caller's full path minus its last four characters:
        /// "C:/apps/tool.exe" gives "C:/apps/tool.config". The GUID stored there, in section
        /// ExeName under key GUID, names the mutex, so copies of the same program share one name.
        /// </summary>
        public static bool IsAlreadyRun()
        {
            _InitFilePath(Assembly.GetCallingAssembly().GetName().CodeBase);

            TInifile ini;
            string guid;
            string fileconfig;

            if (ap_fullpath.Length > 4)
            {
                fileconfig = ap_fullpath.Remove(ap_fullpath.Length - 4, 4) + ".config";
            }
            else { fileconfig = ap_fullpath + ".config"; }


            // On first run a fresh GUID is written and the check runs without a message box.
            if (!File.Exists(fileconfig))
            {
                ini = new TInifile(fileconfig);
                guid = GuidEx.NewGuid().ToString();
                ini.WriteString(ap_exename, "GUID", guid);
                ini.Destroy();
                return IsAlreadyRun(guid);
            }

            ini = new TInifile(fileconfig);
            // A missing key gets a new GUID as default, and writing it back keeps it for later
            // runs.
            guid = ini.ReadString(ap_exename, "GUID", GuidEx.NewGuid().ToString());
            ini.WriteString(ap_exename, "GUID", guid);
            ini.Destroy();

            return IsAlreadyRun(guid, true);
        }
        public static bool IsAlreadyRun(string UnicalGUID, bool isShowError)
        {
            bool ret = IsAlreadyRun(UnicalGUID);
            if (ret)
            {
                if (isShowError)
                {
                    TApplication.ShowMessage("One copy of this program has already run!");
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// CreateMutex asks for initial ownership. A new name makes this process the owner. An
        /// existing name returns a handle to that mutex and sets error 183, which means another
        /// copy holds it. The handle is not kept or closed here, so the mutex stays open until the
        /// process ends. An exception from the call leaves the handle zero and the result false.
        /// </summary>
        public static bool IsAlreadyRun(string UnicalGUID)
        {
            IntPtr mutex = IntPtr.Zero;
            try
            {
                mutex = Threading.NativeMethods.CreateMutex(IntPtr.Zero, true, UnicalGUID);
            }
            catch { }
            if (mutex != IntPtr.Zero && Marshal.GetLastWin32Error() == ERROR_ALREADY_EXISTS)
                return true;

            return false;
        }

        public static void InitFilePath()
        {
            _InitFilePath(Assembly.GetCallingAssembly().GetName().CodeBase);
        }
        private static void _InitFilePath(string re)
        {
            if (re.Length > 7 && re[0] == 'f' && re[1] == 'i' && re[2] == 'l' && re[3] == 'e' && re[4] == ':' && re[5] == '/' && re[6] == '/' && re[7] == '/')
            {
                re = re.Remove(0, Environment.OSVersion.Platform == PlatformID.Unix ? 7 : 8);
            }

            ap_fullpath = re;          //TApplication

            int pos = re.LastIndexOf("\\");
            if (pos == -1) { pos = re.LastIndexOf("/"); if (pos == -1) { ap_path = "/"; ap_exename = ""; return; } else { ap_path = re.Substring(0, pos) + "/"; ap_exename = re.Substring(pos + 1, re.Length - pos - 1); return; } }
            else { ap_path = re.Substring(0, pos) + "\\"; ap_exename = re.Substring(pos + 1, re.Length - pos - 1); return; }
        }
        public static string ExePath
        {                                                            //TApplication
            get
            {
                return ap_path;
            }
        }
        public static string ExeName
        {                                                     //TApplication
            get
            {
                return ap_exename;
            }
        }
        public static string ExeFullPath
        {                                               //TApplication
            get
            {
                return ap_fullpath;
            }
        }

        /// <summary>
        /// The working directory defaults to the file's folder resolved against the current
        /// directory: "bin\tool.exe" run from C:\work starts in C:\work\bin.
        /// </summary>
        public static bool StartEXE(string Filename)
        {
            return StartEXE(Filename, Path.GetDirectoryName(Path.GetFullPath(Filename)), EPrioritet.Normal, "");
        }
        public static bool StartEXE(string Filename, string args)
        {
            return StartEXE(Filename, Path.GetDirectoryName(Path.GetFullPath(Filename)), EPrioritet.Normal, args);
        }
        public static bool StartEXE(string Filename, EPrioritet Priority)
        {
            return StartEXE(Filename, Path.GetDirectoryName(Path.GetFullPath(Filename)), Priority, "");
        }
        public static bool StartEXE(string Filename, EPrioritet Priority, string args)
        {
            return StartEXE(Filename, Path.GetDirectoryName(Path.GetFullPath(Filename)), Priority, args);
        }
        /// <summary>
        /// Priority goes straight in as CreateProcess creation flags, and args goes in unchanged as
        /// the whole command line. Returns CreateProcess's success flag; the filled process
        /// information is not used.
        /// </summary>
        public static bool StartEXE(string Filename, string WorkDir, EPrioritet Priority, string args)
        {
            STARTUPINFO sinfo = new STARTUPINFO();
            SECURITY_ATTRIBUTES proc_sa = new SECURITY_ATTRIBUTES();
            SECURITY_ATTRIBUTES thrd_sa = new SECURITY_ATTRIBUTES();

            proc_sa.nLength = Marshal.SizeOf(proc_sa);
            thrd_sa.nLength = Marshal.SizeOf(thrd_sa);
            string lpApplicationName = Filename;
            string lpCommandLine = args;
            bool bInheritHandles = false;
            EPrioritet dwCreationFlags = Priority;
            IntPtr lpEnvironment = IntPtr.Zero;
            string lpCurrentDirectory = WorkDir;
            PROCESS_INFORMATION pinfo = new PROCESS_INFORMATION();
            return NativeMethods.CreateProcess(lpApplicationName, lpCommandLine, ref proc_sa, ref thrd_sa, bInheritHandles, dwCreationFlags, lpEnvironment, lpCurrentDirectory, ref sinfo, out pinfo);
        }
    }




    /// <summary>
    /// Работа с консолью
    /// </summary>
    public class TConplus
    {
        public static readonly int[] Version = new int[4] { 1, 0, 0, 12 };
        /// <summary>
        /// Filled lazily by ExePath from this library's own assembly, not the running program's.
        /// </summary>
        private static string ap_path;
        /// <summary>
        /// Last answer to Exit that was not y or Y, left for the caller to act on.
        /// </summary>
        public string last;


        public TConplus()
        {
            last = "";
        }

        public void quit()
        {
            System.Console.WriteLine("");
            System.Console.WriteLine("The program is complit!\n Press any key to continue...");
            System.Console.ReadLine();
        }
        public void Print(string str)
        {
            System.Console.WriteLine(str);
        }
        public void PrintW(string str)
        {
            System.Console.Write(str);
        }
        public void Print(char str)
        {
            System.Console.WriteLine(str.ToString());
        }
        public void Print(bool str)
        {
            System.Console.WriteLine(str.ToString());
        }
        public void Print(long str)
        {
            System.Console.WriteLine(str.ToString());
        }
        public void Print(uint str)
        {
            System.Console.WriteLine(str.ToString());
        }
        public void Print(int str)
        {
            System.Console.WriteLine(str.ToString());
        }
        public void Print(byte str)
        {
            System.Console.WriteLine(str.ToString());
        }
        public void Print(short str)
        {
            System.Console.WriteLine(str.ToString());
        }
        public void Print(ushort str)
        {
            System.Console.WriteLine(str.ToString());
        }
        public void Print(sbyte str)
        {
            System.Console.WriteLine(str.ToString());
        }
        public void Print(float str)
        {
            System.Console.WriteLine(str.ToString());
        }
        public void Print(double str)
        {
            System.Console.WriteLine(str.ToString());
        }
        public void Print()
        {
            Print("");
        }
        /// <summary>
        /// Only "y" or "Y" returns true. Any other line, including an empty one or null at end of
        /// input, is stored in last and gives false.
        /// </summary>
        public bool Exit()
        {
            System.Console.WriteLine("");
            string yn = "";
            System.Console.WriteLine("The program is complit!\n  To exit press \"Y\"...");
            yn = System.Console.ReadLine();
            if (yn != "y" && yn != "Y")
            {
                last = yn;
                return false;
            }
            else { System.Console.WriteLine("Good buy!"); return true; }
        }
        public bool Exit(string text)
        {
            System.Console.WriteLine("");
            string yn = "";
            System.Console.WriteLine(text);
            yn = System.Console.ReadLine();
            if (yn != "y" && yn != "Y")
            {
                last = yn;
                return false;
            }
            else { System.Console.WriteLine("Good buy!"); return true; }
        }
        public bool Ask()
        {
            string yn = System.Console.ReadLine();
            if (yn == "y" || yn == "Y") return true;
            return false;
        }
        public string Pause()
        {
            return System.Console.ReadLine();
        }

        /// <summary>
        /// Bad input prints an error line and yields 0, so it cannot be told apart from a typed
        /// zero.
        /// </summary>
        public long GetLong()
        {
            return StrToInt(System.Console.ReadLine(), 0);
        }
        public int GetInt()
        {
            return (int)StrToInt(System.Console.ReadLine(), 0);
        }
        public float GetFloat()
        {
            return (float)StrToReal(System.Console.ReadLine(), 0);
        }
        public double GetReal()
        {
            return StrToReal(System.Console.ReadLine(), 0);
        }
        public byte GetByte()
        {
            return (byte)StrToInt(System.Console.ReadLine(), 0);
        }

        /// <summary>
        /// Int64.Parse accepts surrounding whitespace and a sign, so " 42 " gives 42. "12a", an
        /// empty line, null or a value past the long range print the error and return DefaultValue.
        /// </summary>
        public static long StrToInt(string str, long DefaultValue)
        {
            long ret;
            try { ret = Int64.Parse(str); }
            catch { System.Console.WriteLine("\t#Error. It's not valid a integer value!"); return DefaultValue; }
            return ret;
        }
        /// <summary>
        /// Double.Parse follows the current culture, so "1.5" and "1,5" may read differently on
        /// different machines.
        /// </summary>
        public static double StrToReal(string str, double DefaultValue)
        {
            double ret;
            try { ret = System.Double.Parse(str); }
            catch { System.Console.WriteLine("\t#Error. It's not valid a real value!"); return DefaultValue; }
            return ret;
        }

        public static string ExePath
        {
            get
            {
                if (ap_path == null || ap_path.Length == 0)
                {
                    ap_path = appath();
                }
                return ap_path;
            }
        }

        private static string appath()
        {
            string re = Assembly.GetExecutingAssembly().GetName().CodeBase;

            int pos = re.LastIndexOf("\\");
            if (pos == -1) { pos = re.LastIndexOf("/"); if (pos == -1) return "/"; else { re = re.Substring(0, pos) + "/"; if (re[0] == 'f' && re[1] == 'i' && re[2] == 'l' && re[3] == 'e' && re[4] == ':' && re[5] == '/' && re[6] == '/' && re[7] == '/') { re = re.Remove(0, Environment.OSVersion.Platform == PlatformID.Unix ? 7 : 8); }; return re; } }
            else { re = re.Substring(0, pos) + "\\"; if (re[0] == 'f' && re[1] == 'i' && re[2] == 'l' && re[3] == 'e' && re[4] == ':' && re[5] == '/' && re[6] == '/' && re[7] == '/') { re = re.Remove(0, Environment.OSVersion.Platform == PlatformID.Unix ? 7 : 8); }; return re; }
        }
    }

}
