// Stand-in for the Rg.Plugins.Popup.Extensions namespace, which the app imports but takes nothing from.
namespace Rg.Plugins.Popup.Extensions
{
    static class NamespaceHolder
    {
    }
}
