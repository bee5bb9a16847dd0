// Stand-in for Android.Content.Context (Mono.Android): what the app's code calls of it.
namespace Android.Content
{
    public class Context
    {
    }
}
