// Stand-in for Android's Android.Graphics.Bitmap (the platform does not run here): only its size.
namespace Android.Graphics;


public class Bitmap
{

    public Bitmap(int width, int height)
    {
        this.Width = width;
        this.Height = height;
    }

    public int Width { get; }
    public int Height { get; }

    /// <summary>
    /// Four bytes a pixel, as an ARGB_8888 bitmap takes.
    /// </summary>
    public int ByteCount => this.Width * this.Height * 4;

}   // type: Bitmap
