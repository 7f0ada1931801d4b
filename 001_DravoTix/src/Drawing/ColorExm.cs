using System.Drawing;

namespace DravoTix.Drawing
{
  /// <summary>
  /// A colour whose red, green and blue bytes can be changed one by one.
  /// </summary>
  public struct ColorExm
  {
    public byte R;
    public byte G;
    public byte B;
    private byte a;

    public static explicit operator ColorExm(Color color)
    {
      ColorExm c;
      c.R = color.R;
      c.G = color.G;
      c.B = color.B;
      c.a = color.A;
      return c;
    }

    public static explicit operator Color(ColorExm color)
    {
      return Color.FromArgb(color.a, color.R, color.G, color.B);
    }
  }
}
