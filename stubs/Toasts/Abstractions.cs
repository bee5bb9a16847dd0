// Stand-in for the Toasts.Forms.Plugin.Abstractions namespace, which the app imports but takes nothing from.
namespace Toasts.Forms.Plugin.Abstractions
{
    static class NamespaceHolder
    {
    }
}
