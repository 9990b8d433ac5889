// Stand-in for Android.Content.Intent, IntentFilter, ComponentName and ActivityFlags (Mono.Android): a message naming
// an action or a component class.
using System;
using System.Collections.Generic;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x04000000,
        ExcludeFromRecents = 0x00800000,
        MultipleTask = 0x08000000,
        NewTask = 0x10000000,
        NoHistory = 0x40000000,
        SingleTop = 0x20000000
    }

    public class Intent
    {
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ActionLockedBootCompleted = "android.intent.action.LOCKED_BOOT_COMPLETED";
        public const string ActionQuickbootPoweron = "android.intent.action.QUICKBOOT_POWERON";

        private readonly List<string> _categories = new List<string>();

        public Intent() { }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public string DataString => Data?.ToString();

        public ActivityFlags Flags { get; private set; }

        /// <summary>The class the intent is addressed to (a service or activity of the app), or null.</summary>
        public Type ComponentType { get; }

        public ICollection<string> Categories => _categories;

        public Intent AddCategory(string category)
        {
            _categories.Add(category);
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public override string ToString() => Action ?? ComponentType?.FullName ?? base.ToString();
    }

    public class IntentFilter
    {
        private readonly List<string> _actions = new List<string>();

        public IntentFilter(string action)
        {
            _actions.Add(action);
        }

        public bool HasAction(string action) => _actions.Contains(action);
    }

    public class ComponentName
    {
        public ComponentName(Context context, Java.Lang.Class cls)
        {
            PackageName = context?.PackageName;
            ClassName = cls.Name;
            Type = cls.Type;
        }

        public string PackageName { get; }

        public string ClassName { get; }

        internal Type Type { get; }
    }
}
