/*
 * Choices of where log output goes: file, console, message or none.
 */
using System;

namespace DravoTix.Loging
{
  public enum ELogOut
  {
    File,
    Console,
    Message,
    None
  }
}
