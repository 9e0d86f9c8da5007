// Stand-in for the resource designer that a .NET for Android build generates; this library uses no
// resources, so it is empty.
namespace _Microsoft.Android.Resource.Designer;


public class Resource
{
}   // type: Resource
