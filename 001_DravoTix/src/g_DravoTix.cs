/*
 * Holds three independent parts: an error class that turns numeric codes into messages, a static
 * logger, and wrappers for native local-memory calls. The error class first asks the inherited
 * CaseFrom lookup, then its own codes, then the base class. The logger keeps all of its state in
 * static fields, so output settings, the open file and event subscribers are shared across the
 * whole process. Each text passes to the screen, to the log file if one is open, and then to any
 * LogPrint subscribers. The memory wrappers check the platform on every call and pick coredll.dll
 * on Windows CE or kernel32.dll otherwise.
 */
using System;
using System.Resources;
using System.Runtime.CompilerServices;
using System.IO;
using System.Windows.Forms; 


using DravoTix; 
using DravoTix.Memory; 
using DravoTix.Loging;
using System.Runtime.InteropServices;


namespace DravoTix
{
class TInifiles_Error:TErrorList
{
	const int er_min = 1000;
	public TInifiles_Error()	{ClassName = "Inifiles_Error";}

	/// <summary>
	/// A non-empty result from CaseFrom takes priority over this class's own codes. Codes 1000 and
	/// 1001 map to fixed texts here, and any other code goes to the base class.
	/// </summary>
	public override string CaseError(int Error, string param)
	{
		string msg;
		msg = CaseFrom(Error);
		if(msg != "")
		{
			return msg;
		}

		switch(Error)
		{
			case er_min: return "Fatal error! Operation aborted."; 
			case er_min+1: return "Can't create ini file."; 

			default: return base.CaseError(Error, param);
		}
	} 

	public override int GetMinCase
	{
		get{return er_min;}
	}
}

} //End namespace
namespace DravoTix.Loging
{
	
	public sealed class Log
	{
		private Log () {}

		static private bool debug = false;
		static private bool hide = false;
		static private bool isopen = false;
		static  private StreamWriter wr;
		static	private string comprf = "#> ";
		static private string fname = "main.log";
		static private string path ;

		static private ELogOut state = ELogOut.Console;
		static private TextEventHandler m = null;
		static private TextEventArgs ars = new TextEventArgs();



		static Log () {path = TApplication.ExePath; }

		static public string Path
		{
			get{return path;}
			// Setting the path while a log is open closes and recreates it, and the new file is
			// truncated.
			set{
					path = value;  
					if (isopen) {Close(); Create();}
			}
		}
		static public bool Create (string Filename) {Path = Filename; return Create();}
		static public bool Create()
		{
			// A log already open is closed first, so its file is not opened twice.
			Close();
			try{
					// The directory and the file name are joined without a separator, so the path
					// must end with one, as in "C:\\logs\\" + "main.log". FileMode.Create empties
					// any existing file.
					FileStream fs = new FileStream(path + fname, System.IO.FileMode.Create, FileAccess.Write); 
					wr= new StreamWriter(fs, System.Text.Encoding.Default);
					wr.WriteLine("Log created time is " + System.DateTime.Now);
				}
			catch
				{return false;}
			// This is reached only when no exception was thrown, so a failed open leaves the
			// logger closed and Print skips the file.
			isopen = true;
			return true;
		}

		static public void Close()
		{
			// The closing timestamp is written only if a file is open, so repeated calls are
			// harmless.
			if (isopen && wr != null) 
			{
				wr.WriteLine("Log closed time is " + System.DateTime.Now);
				wr.Close();
			}
			isopen = false;
		}

		static public string ComMes{
			get{return comprf;}
			set{comprf = value;}
		}
	
		static public string FileName{
			get{return fname;}
			set{fname = value;}
		}

		static public bool Debuging{
			get{return debug;}
			set{debug = value;}
		}
		
		static public bool Hide{
			get{return hide;}
			set{hide = value;}
		}

		static public ELogOut State{
			get{return state;}
			set{state = value;}
		}

		/// <summary>
		/// Add and remove are synchronized so that subscribers can change from several threads.
		/// </summary>
		static public event TextEventHandler LogPrint
		{
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { 
						m += (value);
				}
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
						m -= (value); 
				}
		}
	
		static private void OnLogPrint(string text)
		{
			if ( m != null)
			{
				// The same args object is reused and refilled for every message rather than a new
				// one being allocated.
				ars.Text = text;
				m(null, ars);
			}
		}

		static public void Print()
		{ Print(""); }
		static public void Print(string text)
		{
			// Hide only stops the console or message-box output. The file and the event still get
			// the text, and a State outside these two cases also shows nothing.
			if (!hide)
				switch (state)
				{
					case ELogOut.Console:
						Console.WriteLine(text); 
						break;
					case ELogOut.Message:
						TApplication.ShowMessage(text);
						break;
				}
			if (isopen) wr.WriteLine(text);
			OnLogPrint(text);
		}

		static public void PrintCom(string text)
		{
			Print(comprf + text); 
		}

		static public void Error(string text)
		{
			PrintCom("Error! " + text); 
		}

		/// <summary>
		/// With the default prefix, Error("Load", "bad") prints "#&gt; Error! (Load) - bad".
		/// </summary>
		static public void Error(string erMethod, string text)
		{
			PrintCom("Error! (" + erMethod + ") - " + text); 
		}

		static public void Error(System.Exception ex)
		{
			PrintCom("Error! " + ex.Message);
		}

		static public void Error(string erMethod, System.Exception ex)
		{
			PrintCom("Error!  (" + erMethod + ") - " + ex.Message);
		}

		static public void Debug(string text)
		{
			if (debug)
				Print("\t[DEBUG] " + text);
		}
	}
}

namespace DravoTix.Memory
{

    public class NativeMethods
    {
		private enum LocalMemoryFlags: uint
		{
			LMEM_FIXED          = 0x0000,
			LMEM_MOVEABLE       = 0x0002,
			LMEM_NOCOMPACT      = 0x0010,
			LMEM_NODISCARD      = 0x0020,
			LMEM_ZEROINIT       = 0x0040,
			LMEM_MODIFY         = 0x0080,
			LMEM_DISCARDABLE    = 0xF00,
			LMEM_VALID_FLAGS    = 0x0F72,
			LMEM_INVALID_HANDLE = 0x8000,

			LHND                = (LMEM_MOVEABLE | LMEM_ZEROINIT),
			LPTR                = (LMEM_FIXED | LMEM_ZEROINIT),

			NONZEROLHND         = (LMEM_MOVEABLE),
			NONZEROLPTR         = (LMEM_FIXED)
		};
		
		private const string DLL_PC = "kernel32.dll";
		private const string DLL_PPC = "coredll.dll";
		[DllImport(DLL_PPC, EntryPoint="LocalAlloc", SetLastError=true)] 
		private static extern IntPtr LocalAlloc_PPC(LocalMemoryFlags uFlags, UInt32 Bytes);
		[DllImport(DLL_PPC, EntryPoint="LocalReAlloc", SetLastError=true)] 
		private static extern IntPtr LocalReAlloc_PPC(IntPtr hMem, Int32 uBytes, LocalMemoryFlags fuFlags);
		[DllImport(DLL_PPC, EntryPoint="LocalFree", SetLastError=true)] 
		private static extern IntPtr LocalFree_PPC(IntPtr hMem);

		[DllImport(DLL_PC, EntryPoint="LocalAlloc", SetLastError=true)] 
		private static extern IntPtr LocalAlloc_PC(LocalMemoryFlags uFlags, UInt32 Bytes);
		[DllImport(DLL_PC, EntryPoint="LocalReAlloc", SetLastError=true)] 
		private static extern IntPtr LocalReAlloc_PC(IntPtr hMem, Int32 uBytes, LocalMemoryFlags fuFlags);
		[DllImport(DLL_PC, EntryPoint="LocalFree", SetLastError=true)] 
		private static extern IntPtr LocalFree_PC(IntPtr hMem);

		private NativeMethods()
		{}

		private static IntPtr LocalAlloc(LocalMemoryFlags uFlags, UInt32 Bytes)
		{
			// The platform is checked on every call, so a single binary runs on desktop and CE.
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
				return LocalAlloc_PPC(uFlags, Bytes);
			else
				return LocalAlloc_PC(uFlags, Bytes);
		}

		[System.CLSCompliant(false)]
		public static IntPtr AllocHLocal(uint cb) 
		{
			return LocalAlloc(LocalMemoryFlags.LMEM_ZEROINIT,cb);
		}
		/// <summary>
		/// Unlike AllocHGlobal, this returns IntPtr.Zero on failure instead of throwing.
		/// </summary>
		public static IntPtr AllocHLocal(int cb) 
		{
			return LocalAlloc(LocalMemoryFlags.LMEM_ZEROINIT, (uint)cb);
		}
		public static IntPtr AllocHGlobal(int cb) 
		{
			// Memory is zero-filled, and a zero handle becomes OutOfMemoryException.
			IntPtr pNewMem = LocalAlloc(LocalMemoryFlags.LMEM_ZEROINIT,(uint)cb);
			if (pNewMem == IntPtr.Zero)
			{
				throw new OutOfMemoryException();
			}
			return pNewMem;
		}
		public static IntPtr AllocHGlobal(IntPtr cb) 
		{
			// The pointer-sized count is narrowed to int before the allocation.
			return AllocHGlobal((int)cb);
		}

		private static IntPtr LocalReAlloc(IntPtr hMem,int uBytes,LocalMemoryFlags fuFlags)
		{
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
				return LocalReAlloc_PPC(hMem, uBytes, fuFlags);
			else
				return LocalReAlloc_PC(hMem, uBytes, fuFlags);
		}

		public static IntPtr ReAllocHGlobal(IntPtr pv,IntPtr cb)
		{
			// LMEM_MOVEABLE lets the block move, so callers must use the returned pointer and not
			// pv. The new bytes are zeroed.
			IntPtr pNewMem = LocalReAlloc(pv,(int)cb,LocalMemoryFlags.LMEM_MOVEABLE | LocalMemoryFlags.LMEM_ZEROINIT);
			if (pNewMem == IntPtr.Zero)
			{
				throw new OutOfMemoryException();
			}
			return pNewMem;
		}

		private static IntPtr LocalFree(IntPtr hMem)
		{
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
				return LocalFree_PPC(hMem);
			else
				return LocalFree_PC(hMem);
		}
		private static bool IsNotWin32Atom(IntPtr ptr)
		{
			Int64 value = ptr.ToInt64();
			// The int mask ~0xffff sign-extends to every bit above the low 16. For 0x1234 this
			// gives 0, so the value counts as an atom. For 0x120000 the result is nonzero.
			Int64 hiword = value & HIWORDMASK;
			return !(0 == hiword);
		}
		private static readonly int HIWORDMASK = ~0xffff;


		public static void FreeHGlobal(IntPtr hGlobal) 
		{
			// Zero or any other value below 0x10000 throws ArgumentException, and the result of
			// LocalFree is not checked.
			if (IsNotWin32Atom(hGlobal))
			{
				LocalFree(hGlobal);
			}
			else
			{
				throw new ArgumentException("hGlobal is not an unmanaged atom.");
			}
		}
		public static void FreeHLocal(IntPtr hMem) 
		{
			// A zero handle is ignored without error, unlike in FreeHGlobal.
			if (hMem != IntPtr.Zero)
				LocalFree(hMem);
		}
    }
}
