// Stand-in for Plugin.Media.Abstractions' MediaFile: a photo or video taken or picked, by its path and a way to read it.
using System;
using System.IO;

namespace Plugin.Media.Abstractions
{
    public class MediaFile
    {
        readonly Func<Stream> _streamGetter;

        public MediaFile(string path, Func<Stream> streamGetter)
        {
            Path = path;
            _streamGetter = streamGetter;
        }

        public string Path { get; }

        /// <summary>
        /// A new stream each call; the caller disposes it.
        /// </summary>
        public Stream GetStream() => _streamGetter();
    }
}
