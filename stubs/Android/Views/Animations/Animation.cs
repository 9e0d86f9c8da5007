// Stand-in for Android's Android.Views.Animations.Animation (the platform does not run here).
namespace Android.Views.Animations;


public abstract class Animation
{

    /// <summary>
    /// In milliseconds.
    /// </summary>
    public long Duration { get; set; }

}   // type: Animation
