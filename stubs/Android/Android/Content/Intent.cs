// Stand-in for Android.Content.Intent (Mono.Android): an action, data, type, categories, flags and
// extras, as the app builds and reads them.
using System;
using System.Collections.Generic;
using System.Text;
using Android.OS;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        GrantWriteUriPermission = 0x2,
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
        ClearTop = 0x4000000,
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryHome = "android.intent.category.HOME";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        Bundle _extras;
        readonly List<string> _categories = new List<string>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        /// <summary>An explicit intent for that component class of the app.</summary>
        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
            Component = new ComponentName(packageContext.PackageName, type.FullName);
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; private set; }

        public string Type { get; private set; }

        public ActivityFlags Flags { get; set; }

        public ComponentName Component { get; set; }

        /// <summary>The managed class an explicit intent names.</summary>
        public Type ComponentType { get; private set; }

        public ICollection<string> Categories => _categories.Count == 0 ? null : _categories.ToArray();

        /// <summary>A copy of the extras, or null when there are none.</summary>
        public Bundle Extras => _extras == null ? null : new Bundle(_extras);

        Bundle Writable => _extras ??= new Bundle();

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        /// <summary>Sets the type and clears the data, as Android does.</summary>
        public Intent SetType(string type)
        {
            Type = type;
            Data = null;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            Type = null;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent AddCategory(string category)
        {
            if (!_categories.Contains(category))
                _categories.Add(category);
            return this;
        }

        public bool HasCategory(string category) => _categories.Contains(category);

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            Writable.PutString(name, value);
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            Writable.PutInt(name, value);
            return this;
        }

        public Intent PutExtra(string name, long value)
        {
            Writable.PutLong(name, value);
            return this;
        }

        public Intent PutExtra(string name, bool value)
        {
            Writable.PutBoolean(name, value);
            return this;
        }

        public Intent PutExtra(string name, Java.Lang.Object value)
        {
            Writable.PutParcelable(name, value);
            return this;
        }

        public Intent PutExtras(Bundle extras)
        {
            Writable.PutAll(extras);
            return this;
        }

        public bool HasExtra(string name) => _extras != null && _extras.ContainsKey(name);

        public string GetStringExtra(string name) => _extras?.GetString(name);

        public int GetIntExtra(string name, int defaultValue) => _extras == null ? defaultValue : _extras.GetInt(name, defaultValue);

        public bool GetBooleanExtra(string name, bool defaultValue) => _extras == null ? defaultValue : _extras.GetBoolean(name, defaultValue);

        /// <summary>An ACTION_CHOOSER intent wrapping the target, as the system's app picker takes it.</summary>
        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.PutExtra(ExtraIntent, target);
            if (title != null)
                chooser.PutExtra(ExtraTitle, title);
            // Android also hands the target's URI to the chooser as ClipData before copying grant
            // flags; this stub sets no ClipData and copies the two grant flags whether or not the
            // target holds any data.
            chooser.Flags = target.Flags & (ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);
            return chooser;
        }

        public override string ToString()
        {
            var text = new StringBuilder("Intent {");
            if (Action != null) text.Append(" act=").Append(Action);
            if (_categories.Count > 0) text.Append(" cat=[").Append(string.Join(",", _categories)).Append(']');
            if (Data != null) text.Append(" dat=").Append(Data);
            if (Type != null) text.Append(" typ=").Append(Type);
            if (Flags != 0) text.Append(" flg=0x").Append(((int)Flags).ToString("x"));
            if (Component != null) text.Append(" cmp=").Append(Component);
            // Android's ToString shows only "(has extras)" here; this stub prints the bundle's own
            // text instead.
            if (_extras != null) text.Append(" extras=").Append(_extras);
            return text.Append(" }").ToString();
        }
    }
}
