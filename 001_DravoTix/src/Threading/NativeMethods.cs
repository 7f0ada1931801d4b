using System;
using System.Runtime.InteropServices;

namespace DravoTix.Threading
{
    /// <summary>
    /// Native synchronisation calls. Internal, so PDCForm's NativeMethods stays DravoTix.NativeMethods.
    /// </summary>
    internal class NativeMethods
    {
        [DllImport("coredll.dll", EntryPoint = "CreateMutexW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CreateMutex_PPC(IntPtr lpMutexAttributes, bool bInitialOwner, string lpName);

        [DllImport("kernel32.dll", EntryPoint = "CreateMutexW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CreateMutex_PC(IntPtr lpMutexAttributes, bool bInitialOwner, string lpName);

        private NativeMethods()
        { }

        /// <summary>
        /// Creates or opens a named mutex; the last Win32 error is ERROR_ALREADY_EXISTS when the
        /// name was taken.
        /// </summary>
        internal static IntPtr CreateMutex(IntPtr lpMutexAttributes, bool bInitialOwner, string lpName)
        {
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
                return CreateMutex_PPC(lpMutexAttributes, bInitialOwner, lpName);
            else return CreateMutex_PC(lpMutexAttributes, bInitialOwner, lpName);
        }
    }
}
