using System.Threading;

namespace DravoTix.Threading
{
  /// <summary>
  /// Thread helpers.
  /// </summary>
  public class ThreadEx
  {
    private ThreadEx() { }

    /// <summary>
    /// Aborts the given thread.
    /// </summary>
    public static void Abort(Thread thread)
    {
      thread.Abort();
    }
  }
}
