/*
 * Dumps the app's own log lines by running logcat filtered to the VVMLog tag at debug level and
 * above, with every other tag silenced. It returns them as one string, or an empty string on an
 * IOException. The assembly attribute registers it as the Android ICrashHelper for
 * DependencyService.
 */
using Java.IO;
using Java.Lang;
using System.Text;
using VesselViewMobile.Shared.AppCenter;

[assembly: Xamarin.Forms.Dependency(typeof(VesselViewMobile.Droid.AppCenter.CrashHelper_Android))]

namespace VesselViewMobile.Droid.AppCenter
{
    public class CrashHelper_Android : ICrashHelper
    {

        public string GetSystemLog()
        {
            string retval = "";
            try
            {
                
                // The -d flag makes logcat print the current buffer and exit, so ReadLine reaches
                // end of stream and the loop ends.
                Process process = Runtime.GetRuntime().Exec("logcat -d VVMLog:D *:S");
                BufferedReader bufferedReader = new BufferedReader(new InputStreamReader(process.InputStream));

                System.Text.StringBuilder log = new System.Text.StringBuilder();
                string line = "";
                while ((line = bufferedReader.ReadLine()) != null)
                {
                    log.Append(line);
                    // ReadLine strips line terminators, so the platform separator is added back
                    // after each line.
                    log.Append(JavaSystem.LineSeparator());
                }

                bufferedReader.Close();

                retval = log.ToString();
            }
            catch (IOException)
            {
            }

            return retval;
        }

    }
}
