// Stand-in for java.io (Mono.Android: File, readers, writers, IOException) over System.IO.
using System;
using System.IO;
using System.Text;

namespace Java.IO
{
    /// <summary>
    /// Derives straight from Throwable, whereas Java's IOException extends Exception.
    /// </summary>
    public class IOException : Java.Lang.Throwable
    {
        public IOException() { }

        public IOException(string message) : base(message) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException() { }

        public FileNotFoundException(string message) : base(message) { }
    }

    public class File : Java.Lang.Object
    {
        public static readonly string Separator = "/";

        readonly string _path;

        public File(string pathname)
        {
            _path = pathname ?? throw new ArgumentNullException(nameof(pathname));
        }

        /// <summary>
        /// Path.Combine drops the parent when the child is rooted, so "/b" under "/a" gives "/b",
        /// where Java gives "/a/b"; the same holds for the string constructor below.
        /// </summary>
        public File(File parent, string child) : this(parent == null ? child : System.IO.Path.Combine(parent._path, child))
        {
        }

        public File(string parent, string child) : this(parent == null ? child : System.IO.Path.Combine(parent, child))
        {
        }

        public string Path => _path;

        public string AbsolutePath => System.IO.Path.GetFullPath(_path);

        public string Name => System.IO.Path.GetFileName(_path);

        public File ParentFile
        {
            get
            {
                var parent = System.IO.Path.GetDirectoryName(_path);
                return string.IsNullOrEmpty(parent) ? null : new File(parent);
            }
        }

        public bool Exists() => System.IO.File.Exists(_path) || Directory.Exists(_path);

        public bool IsDirectory => Directory.Exists(_path);

        public long Length() => System.IO.File.Exists(_path) ? new FileInfo(_path).Length : 0;

        /// <summary>Creates the empty file; false when it already exists; a missing folder throws IOException.</summary>
        public bool CreateNewFile()
        {
            try
            {
                using (new FileStream(_path, FileMode.CreateNew)) { }
                return true;
            }
            catch (System.IO.IOException) when (Exists())
            {
                return false;
            }
            catch (Exception e) when (e is DirectoryNotFoundException || e is UnauthorizedAccessException || e is System.IO.IOException)
            {
                throw new IOException(e.Message);
            }
        }

        /// <summary>Deletes the file or empty folder; false when that fails.</summary>
        public bool Delete()
        {
            try
            {
                if (System.IO.File.Exists(_path))
                    System.IO.File.Delete(_path);
                else if (Directory.Exists(_path))
                    Directory.Delete(_path);
                else
                    return false;
                return true;
            }
            catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }

        public bool Mkdirs()
        {
            if (Directory.Exists(_path))
                return false;
            // A folder that cannot be made throws here, where Java's mkdirs returns false.
            Directory.CreateDirectory(_path);
            return true;
        }

        public override string ToString() => _path;
    }

    public abstract class Writer : Java.Lang.Object
    {
        public abstract void Write(string str);

        public abstract void Flush();

        public abstract void Close();
    }

    public class FileWriter : Writer
    {
        readonly StreamWriter _writer;

        public FileWriter(File file, bool append)
        {
            try
            {
                _writer = new StreamWriter(file.Path, append, new UTF8Encoding(false));
            }
            catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException)
            {
                throw new FileNotFoundException(file.Path + ": " + e.Message);
            }
        }

        public override void Write(string str) => _writer.Write(str);

        public override void Flush() => _writer.Flush();

        public override void Close() => _writer.Dispose();
    }

    public class BufferedWriter : Writer
    {
        readonly Writer _out;
        readonly StringBuilder _buffer = new StringBuilder();

        public BufferedWriter(Writer @out)
        {
            _out = @out;
        }

        /// <summary>
        /// Text stays in memory until Flush or Close, where Java's BufferedWriter also passes it on
        /// once its buffer fills.
        /// </summary>
        public override void Write(string str) => _buffer.Append(str);

        public void NewLine() => _buffer.Append('\n');

        public override void Flush()
        {
            _out.Write(_buffer.ToString());
            _buffer.Clear();
            _out.Flush();
        }

        public override void Close()
        {
            Flush();
            _out.Close();
        }
    }

    public abstract class Reader : Java.Lang.Object
    {
        internal abstract TextReader Text { get; }

        public virtual void Close() => Text.Dispose();
    }

    public class InputStreamReader : Reader
    {
        readonly StreamReader _reader;

        public InputStreamReader(Stream @in)
        {
            _reader = new StreamReader(@in, Encoding.UTF8);
        }

        internal override TextReader Text => _reader;
    }

    public class BufferedReader : Reader
    {
        readonly Reader _in;

        public BufferedReader(Reader @in)
        {
            _in = @in;
        }

        internal override TextReader Text => _in.Text;

        /// <summary>The next line without its end, or null at the end of the stream.</summary>
        public string ReadLine() => Text.ReadLine();
    }
}
