namespace WelbeBex.Graphics;


public class XResizeOptions
{

    public XResizeOptions(int width, int height)
    {
        this.Width = width;
        this.Height = height;
    }

    public int Width { get; }
    public int Height { get; }

}   // type: XResizeOptions
