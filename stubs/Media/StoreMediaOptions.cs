// Stand-in for Plugin.Media.Abstractions' camera and video options and PhotoSize.
namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Full
    }

    public class StoreCameraMediaOptions
    {
        public bool SaveToAlbum { get; set; }

        public string Directory { get; set; }

        public PhotoSize PhotoSize { get; set; }
    }

    public class StoreVideoOptions : StoreCameraMediaOptions
    {
    }
}
