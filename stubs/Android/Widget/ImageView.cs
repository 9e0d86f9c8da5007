// Stand-in for Android's Android.Widget.ImageView (the platform does not run here): it keeps what
// it is shown and the last animation started, and its size is set by the caller, as layout sets it
// on a device.
using Android.Graphics;
using Android.Views.Animations;


namespace Android.Widget;


public class ImageView
{

    public int Width { get; set; }
    public int Height { get; set; }

    public Bitmap? ImageBitmap { get; private set; }
    public Animation? Animation { get; private set; }


    public void SetImageBitmap(Bitmap? bitmap)
    {
        this.ImageBitmap = bitmap;
    }


    public void StartAnimation(Animation animation)
    {
        this.Animation = animation;
    }

}   // type: ImageView
