// Stand-in for the Plugin.Media namespace, which the app imports but takes nothing from.
namespace Plugin.Media
{
    static class NamespaceHolder
    {
    }
}
