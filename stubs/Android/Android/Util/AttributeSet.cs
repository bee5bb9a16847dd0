// Stand-in for Android.Util.IAttributeSet (Mono.Android): the attributes a layout file gives a view.
namespace Android.Util
{
    public interface IAttributeSet
    {
        int AttributeCount { get; }

        /// <summary>The attribute's resource id (an R.attr value).</summary>
        int GetAttributeNameResource(int index);

        string GetAttributeValue(int index);
    }
}
