/*
 * Sequential layout mirroring Win32 STARTUPINFO, with its string fields marshalled as ANSI.
 */
using System;
using System.Runtime.InteropServices;

namespace DravoTix
{
  [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
  internal struct STARTUPINFO
  {
    /// <summary>
    /// Must be set to the marshalled size of this struct before a native call reads it.
    /// </summary>
    public int     cb;
    public String  lpReserved;
    public String  lpDesktop;
    public String  lpTitle;
    public int     dwX;
    public int     dwY;
    public int     dwXSize;
    public int     dwYSize;
    public int     dwXCountChars;
    public int     dwYCountChars;
    public int     dwFillAttribute;
    /// <summary>
    /// Selects which of the position, size, show-window and standard-handle fields are honoured.
    /// </summary>
    public int     dwFlags;
    public Int16   wShowWindow;
    public Int16   cbReserved2;
    public IntPtr  lpReserved2;
    public IntPtr  hStdInput;
    public IntPtr  hStdOutput;
    public IntPtr  hStdError;
  }
}
