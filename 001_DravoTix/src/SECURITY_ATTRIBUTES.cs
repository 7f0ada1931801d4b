/*
 * Sequential layout mirroring Win32 SECURITY_ATTRIBUTES; nLength must hold the struct's size in
 * bytes.
 */
using System.Runtime.InteropServices;

namespace DravoTix
{
  [StructLayout(LayoutKind.Sequential)]
  internal struct SECURITY_ATTRIBUTES
  {
    public int    nLength;
    public System.IntPtr lpSecurityDescriptor;
    public int    bInheritHandle;
  }
}
