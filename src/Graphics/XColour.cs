namespace WelbeBex.Graphics;


/// <summary>
/// A colour; its Name, when it has one, is what a cache key shows of it.
/// </summary>
public class XColour
{

    public XColour(string? name, byte red, byte green, byte blue, byte alpha = 255)
    {
        this.Name = name;
        this.Red = red;
        this.Green = green;
        this.Blue = blue;
        this.Alpha = alpha;
    }

    public string? Name { get; }
    public byte Red { get; }
    public byte Green { get; }
    public byte Blue { get; }
    public byte Alpha { get; }

}   // type: XColour
