// Stand-in for Android's Android.Views.Animations.AlphaAnimation (the platform does not run here):
// it animates nothing.
namespace Android.Views.Animations;


public class AlphaAnimation : Animation
{

    public AlphaAnimation(float fromAlpha, float toAlpha)
    {
    }

}   // type: AlphaAnimation
