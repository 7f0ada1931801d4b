/*
 * Enumerations for message-box dialogs and process priority. The implicit values of EDialogResult
 * and EMessageBoxButtons, and the hex values elsewhere, match the Win32 message-box and
 * priority-class constants.
 */
namespace DravoTix
{
  public enum EDialogResult
  {
    None,
    Ok,
    Cancel,
    Abort,
    Retry,
    Ignore,
    Yes,
    No
  }
  public enum EMessageBoxButtons
  {
    Ok,
    OKCancel,
    AbortRetryIgnore,
    YesNoCancel,
    YesNo,
    RetryCancel
  }
  public enum EMessageBoxDefaultButton
  {
    Button1 = 0x000000,
    Button2 = 0x000100,
    Button3 = 0x000200
  }
  public enum EMessageBoxIcon
  {
    None = 0x000000,
    Hand = 0x000010,
    Question = 0x000020,
    Exclamation = 0x000030,
    Asterisk = 0x000040
  }
  public enum EMessageBoxOptions
  {
    DefaultDesktopOnly = 0x020000,
    RightAlign = 0x080000,
    RtlReading = 0x100000,
    ServiceNotification = 0x200000
  }
  /// <summary>
  /// Values do not grow with priority: AboveNormal (0x8000) is larger than RealTime (0x100), so
  /// never compare them by size.
  /// </summary>
  public enum EPrioritet : uint
  {
    RealTime = 0x00000100,
    High = 0x00000080,
    AboveNormal = 0x00008000,
    Normal = 0x00000020,
    BelowNormal = 0x00004000,
    Idle = 0x00000040
  }
}
