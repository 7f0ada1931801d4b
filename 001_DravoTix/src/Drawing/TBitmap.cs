using System;
using System.Drawing;

namespace DravoTix.Drawing
{
  /// <summary>
  /// A picture of fixed size whose pixels are read and written one by one.
  /// </summary>
  public class TBitmap : IDisposable
  {
    private Bitmap bmp;

    public TBitmap(int width, int height)
    {
      bmp = new Bitmap(width, height);
    }

    /// <summary>
    /// Copies the pixels of the part that both pictures cover.
    /// </summary>
    public void FromBitmap(Bitmap source)
    {
      int w = Math.Min(bmp.Width, source.Width);
      int h = Math.Min(bmp.Height, source.Height);
      for (int x = 0; x < w; x++)
        for (int y = 0; y < h; y++)
          bmp.SetPixel(x, y, source.GetPixel(x, y));
    }

    public Color GetPixel(int x, int y)
    {
      return bmp.GetPixel(x, y);
    }

    public void SetPixel(int x, int y, Color color)
    {
      bmp.SetPixel(x, y, color);
    }

    /// <summary>
    /// A new Bitmap with the current pixels.
    /// </summary>
    public Bitmap ToBitmap()
    {
      return new Bitmap(bmp);
    }

    public void Dispose()
    {
      bmp.Dispose();
    }
  }
}
