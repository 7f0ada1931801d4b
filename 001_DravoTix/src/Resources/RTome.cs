/*
 * Wraps an array of text strings; in a default instance Text is null.
 */
namespace DravoTix.Resources
{
  public struct RTome
  {
    public string[] Text;
  }
}
