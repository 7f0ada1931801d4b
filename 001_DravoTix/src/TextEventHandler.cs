/*
 * Delegate for events that pass a TextEventArgs from a sender.
 */
namespace DravoTix
{
  public delegate void TextEventHandler(object sender, TextEventArgs arg);
}
