/*
 * Re-exposes the generated Android resource designer class, adding no members.
 */
namespace WelbeBex.ImageLoader;


public class Resource : _Microsoft.Android.Resource.Designer.Resource
{
}
