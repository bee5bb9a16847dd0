// Stands in for Android starting the app: creates the launcher activity and drives its lifecycle, and reads the user's touches from standard input.
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Firebase.Messaging;
using Xamarin.Forms.Platform.Android;

namespace Launcher
{
    /// <summary>
    /// Commands, one a line: show, tap TEXT, enter NAME TEXT, swipe left|right, back, quit; and what the phone does
    /// around the app: home, resume, clock, push, notification, module, wait. After each, the screen
    /// is printed once the main thread has settled.
    /// </summary>
    public static class Program
    {
        const string Help = "commands: show | tap TEXT | enter NAME TEXT | swipe left|right | back | home | resume | clock 12|24 | push KEY=VALUE ... | notification [TEXT] | module out|in | wait SECONDS|TEXT | quit";

        static Screen _screen;

        /// <summary>The app's activity on top of its task, or null when none is left.</summary>
        static Activity Shown => Activity.Top;

        public static int Main(string[] args)
        {
            _screen = new Screen();
            // The app killing its own process ends the session.
            Android.OS.Process.Killer = pid =>
            {
                Console.WriteLine("(the app closed)");
                Environment.Exit(0);
            };
            // Android creates, starts and resumes a launched activity in one go on the main thread.
            Activity.Launch(new Intent(Application.Context, FindLauncherActivity()).SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher));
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
                Print(command == "wait" ? Wait(rest) : Run(command, rest));
                if (Shown == null || Shown.IsFinishing)
                {
                    Console.WriteLine("(the app closed)");
                    break;
                }
            }
            MainLooper.Invoke(() =>
            {
                var activity = Shown;
                if (activity == null)
                    return;
                if (activity.State == Activity.LifecycleState.Resumed)
                    activity.PerformPause();
                if (activity.State == Activity.LifecycleState.Paused)
                    activity.PerformStop();
                activity.PerformDestroy();
            });
            // What the app posted on its way out runs, and what the services it started run ends
            // (within a minute), before the process ends.
            Thread.Sleep(200);
            MainLooper.Invoke(() => { });
            if (!IntentService.WaitForWork(TimeSpan.FromMinutes(1)))
                Console.WriteLine("(a started service was still running after a minute)");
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
                    if (Shown?.State != Activity.LifecycleState.Resumed && (command == "tap" || command == "enter" || command == "back"))
                    {
                        message = "the app is in the background: resume opens it";
                        return;
                    }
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
                                Shown.PerformBackPressed();
                            break;
                        case "home":
                            Activity.GoHome();
                            break;
                        case "resume":
                        case "open":
                            Activity.BringToFront();
                            break;
                        case "clock" when rest == "12" || rest == "24":
                            Android.Text.Format.DateFormat.Time1224 = rest;
                            message = $"the phone's clock shows {rest}-hour time";
                            break;
                        case "push":
                            message = Push(rest);
                            break;
                        case "notification":
                            message = OpenNotification(rest);
                            break;
                        case "module" when rest == "out" || rest == "in":
                            Environment.SetEnvironmentVariable("VVM_MODULE_IN_RANGE", rest == "out" ? "0" : "1");
                            message = $"the module is {(rest == "out" ? "out of" : "in")} range";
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

        /// <summary>
        /// A push message as Firebase delivers it: title= and body= make its notification part, the
        /// other KEY=VALUE pairs its data (a value runs on to the next KEY=).
        /// </summary>
        static string Push(string rest)
        {
            var data = new Dictionary<string, string>();
            string key = null;
            foreach (var word in rest.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                var equals = word.IndexOf('=');
                if (equals > 0)
                    data[key = word.Substring(0, equals)] = word.Substring(equals + 1);
                else if (key != null)
                    data[key] += " " + word;
                else
                    return "push KEY=VALUE ... (title= and body= are its notification)";
            }
            data.Remove("title", out var title);
            data.Remove("body", out var body);
            FirebaseMessagingService.Deliver(new RemoteMessage("local-push", data, title, body));
            return null;
        }

        /// <summary>Taps the newest notification in the tray whose title or text holds TEXT (any, without).</summary>
        static string OpenNotification(string text)
        {
            var tray = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);
            var found = tray.ActiveNotifications.Reverse().FirstOrDefault(n => $"{n.Value.Title} {n.Value.Text}".Contains(text, StringComparison.OrdinalIgnoreCase));
            return found.Value != null && tray.Open(found.Key) ? null : $"no notification shows \"{text}\"";
        }

        /// <summary>Waits SECONDS, or until the screen shows TEXT (at most 30 s).</summary>
        static string Wait(string rest)
        {
            if (int.TryParse(rest, out var seconds))
            {
                Thread.Sleep(TimeSpan.FromSeconds(Math.Clamp(seconds, 0, 600)));
                return null;
            }
            var clock = Stopwatch.StartNew();
            string screen = null;
            while (clock.Elapsed < TimeSpan.FromSeconds(30))
            {
                MainLooper.Invoke(() => screen = Render());
                if (screen.Contains(rest, StringComparison.OrdinalIgnoreCase))
                    return null;
                Thread.Sleep(100);
            }
            return $"\"{rest}\" did not show within 30 s";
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
            if (Shown?.State != Activity.LifecycleState.Resumed)
                return "(the home screen: the app is in the background)";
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
