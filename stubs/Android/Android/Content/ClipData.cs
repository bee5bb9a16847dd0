// Stand-in for Android.Content.ClipData (Mono.Android): a labelled piece of clipboard or drag data.
namespace Android.Content
{
    public class ClipData : Java.Lang.Object
    {
        ClipData(string label, string text)
        {
            Label = label;
            Text = text;
        }

        public string Label { get; }

        public string Text { get; }

        public static ClipData NewPlainText(string label, string text) => new ClipData(label, text);
    }
}
