// Stand-in for Android.App.Application (Mono.Android): the app's process-wide context.
namespace Android.App
{
    public class Application : Android.Content.Context
    {
        static Application _context;
        static readonly object _gate = new object();

        /// <summary>The application context; it exists from the start of the process.</summary>
        public static Android.Content.Context Context
        {
            get
            {
                lock (_gate)
                    return _context ??= new Application();
            }
        }

        public override Android.Content.Context ApplicationContext => Context;
    }
}
