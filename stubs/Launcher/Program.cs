// Stands in for Android starting the app: creates the launcher activity and drives its lifecycle, and reads the user's touches from standard input.
using System;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Xamarin.Forms.Platform.Android;

namespace Launcher
{
    /// <summary>
    /// Commands, one a line: show, tap TEXT, enter NAME TEXT, swipe left|right, back, quit. After each, the screen is
    /// printed once the main thread has settled.
    /// </summary>
    public static class Program
    {
        const string Help = "commands: show | tap TEXT | enter NAME TEXT | swipe left|right | back | quit";

        static Screen _screen;
        static Activity _activity;

        public static int Main(string[] args)
        {
            _screen = new Screen();
            _activity = (Activity)Activator.CreateInstance(FindLauncherActivity());
            // Android creates, starts and resumes a launched activity in one go on the main thread.
            MainLooper.Invoke(() =>
            {
                _activity.PerformCreate(null);
                _activity.PerformStart();
                _activity.PerformResume();
            });
            Print(null);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                    continue;
                Console.WriteLine($"> {line}");
                var space = line.IndexOf(' ');
                var command = space < 0 ? line : line.Substring(0, space);
                var rest = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
                if (command == "quit")
                    break;
                Print(Run(command, rest));
                if (_activity.IsFinishing)
                {
                    Console.WriteLine("(the app closed)");
                    break;
                }
            }
            MainLooper.Invoke(() =>
            {
                if (_activity.State == Activity.LifecycleState.Resumed)
                    _activity.PerformPause();
                _activity.PerformStop();
                _activity.PerformDestroy();
            });
            // What the app posted on its way out runs before the process ends.
            Thread.Sleep(200);
            MainLooper.Invoke(() => { });
            return 0;
        }

        /// <summary>
        /// As Android reads the package's manifest: the activity marked MainLauncher, looked for in
        /// the app's assemblies (those built against Android) in the app's folder.
        /// </summary>
        static Type FindLauncherActivity()
        {
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                Assembly assembly;
                try { assembly = Assembly.Load(AssemblyName.GetAssemblyName(file)); }
                catch (BadImageFormatException) { continue; }
                if (!assembly.GetReferencedAssemblies().Any(a => a.Name == typeof(Activity).Assembly.GetName().Name))
                    continue;
                var activity = assembly.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                if (activity != null)
                    return activity;
            }
            throw new InvalidOperationException("No activity of the app is marked MainLauncher = true.");
        }

        static string Run(string command, string rest)
        {
            string message = null;
            try
            {
                // What happened since (a page pushed after a long load) is on the screen first.
                Settle();
                MainLooper.Invoke(() =>
                {
                    // Touches go to what is on the screen now.
                    _screen.Render();
                    switch (command)
                    {
                        case "show":
                            break;
                        case "tap":
                            message = _screen.Tap(rest);
                            break;
                        case "enter":
                            message = _screen.Enter(rest);
                            break;
                        case "swipe":
                            message = _screen.Swipe(rest);
                            break;
                        case "back":
                            if (!_screen.Back())
                                _activity.PerformBackPressed();
                            break;
                        default:
                            message = Help;
                            break;
                    }
                });
            }
            catch (Exception e)
            {
                message = $"the app threw: {e}";
            }
            return message;
        }

        static void Print(string message)
        {
            var screen = Settle();
            if (message != null)
                Console.WriteLine($"({message})");
            Console.WriteLine(screen);
            Console.WriteLine(new string('-', 40));
        }

        /// <summary>
        /// Waits until what was posted or awaited has run: the main thread answers at once, no view
        /// is animating and the screen stays the same for 200 ms, or 5 s have passed.
        /// </summary>
        static string Settle()
        {
            var clock = Stopwatch.StartNew();
            string last = null;
            var sameSince = TimeSpan.Zero;
            while (true)
            {
                var answered = Stopwatch.StartNew();
                MainLooper.Invoke(() => { });
                var quiet = answered.ElapsedMilliseconds < 50 && !MainLooper.IsAnimating;
                string screen = null;
                MainLooper.Invoke(() => screen = Render());
                if (screen != last || !quiet)
                    sameSince = clock.Elapsed;
                last = screen;
                if (clock.Elapsed - sameSince >= TimeSpan.FromMilliseconds(200) || clock.Elapsed > TimeSpan.FromSeconds(5))
                    return screen;
                Thread.Sleep(40);
            }
        }

        static string Render()
        {
            try
            {
                return _screen.Render();
            }
            catch (Exception e)
            {
                return $"(the screen could not be drawn: {e.Message})";
            }
        }
    }
}
