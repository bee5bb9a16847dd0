// Stand-in for Xamarin.Essentials' SecureStorage: key/value pairs kept in a file of the app's files folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Keeps every pair as plain JSON in one file. Unlike Xamarin.Essentials, which encrypts values
    /// with an Android KeyStore key, this stub encrypts nothing.
    /// </summary>
    public static class SecureStorage
    {
        const string StoreFile = "SecureStorage.json";

        static readonly object _gate = new object();

        static string StorePath => Path.Combine(AppStorage.Folder, StoreFile);

        /// <summary>
        /// Null when the key was never set.
        /// </summary>
        public static Task<string> GetAsync(string key)
        {
            lock (_gate)
                return Task.FromResult(Load().TryGetValue(key, out var value) ? value : null);
        }

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            lock (_gate)
            {
                var values = Load();
                values[key] = value;
                var temporary = StorePath + ".tmp";
                File.WriteAllText(temporary, JsonSerializer.Serialize(values));
                File.Move(temporary, StorePath, true);
            }
            return Task.CompletedTask;
        }

        static Dictionary<string, string> Load()
        {
            if (!File.Exists(StorePath))
                return new Dictionary<string, string>();
            return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(StorePath));
        }
    }
}
