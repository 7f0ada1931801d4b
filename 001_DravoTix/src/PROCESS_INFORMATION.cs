/*
 * Sequential layout mirroring Win32 PROCESS_INFORMATION, holding handles and ids of a process and
 * its main thread.
 */
using System;
using System.Runtime.InteropServices;

namespace DravoTix
{
  [StructLayout(LayoutKind.Sequential)]
  internal struct PROCESS_INFORMATION
  {

    public IntPtr hProcess;
    public IntPtr hThread;
    public int    dwProcessId;
    public int    dwThreadId;
  }
}
