// Stand-in for Android.Resource (Mono.Android): the framework's attribute ids the code reads.
namespace Android
{
    public partial class Resource
    {
        public partial class Attribute
        {
            public const int StateFocused = 16842908;
            public const int StateEnabled = 16842910;
            public const int StateSelected = 16842913;
            public const int StatePressed = 16842919;
            public const int StateActivated = 16843518;
        }
    }
}
