using System;

namespace DravoTix.Threading
{
  /// <summary>
  /// Makes unique names, such as the one-copy mutex name of a program.
  /// </summary>
  public class GuidEx
  {
    private GuidEx() { }

    /// <summary>
    /// A new Guid on each call.
    /// </summary>
    public static Guid NewGuid()
    {
      return Guid.NewGuid();
    }
  }
}
