/*
 * Lifecycle states a thread can be in, from Unstarted to Stopped.
 */
namespace DravoTix.Threading
{
  public enum ThreadState
  {
    Unstarted,
    Running,
    WaitSleepJoin,
    SuspendRequested,
    Suspended,
    Stopped
  }
}
