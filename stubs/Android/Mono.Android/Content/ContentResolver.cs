// Stand-in for Android.Content.ContentResolver and Android.Database.ContentObserver (Mono.Android): holds the phone's
// settings values and calls the observers registered for a setting when it changes.
using System.Collections.Generic;
using System.Linq;

namespace Android.Content
{
    public class ContentResolver
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        private readonly List<(Android.Net.Uri Uri, Android.Database.ContentObserver Observer)> _observers = new List<(Android.Net.Uri, Android.Database.ContentObserver)>();

        internal string Get(string uri)
        {
            lock (_values)
                return _values.TryGetValue(uri, out var value) ? value : null;
        }

        internal void Put(string uri, string value)
        {
            lock (_values)
                _values[uri] = value;
            NotifyChange(Android.Net.Uri.Parse(uri), null);
        }

        public void RegisterContentObserver(Android.Net.Uri uri, bool notifyForDescendants, Android.Database.ContentObserver observer)
        {
            lock (_observers)
                _observers.Add((uri, observer));
        }

        public void UnregisterContentObserver(Android.Database.ContentObserver observer)
        {
            lock (_observers)
                _observers.RemoveAll(o => o.Observer == observer);
        }

        public void NotifyChange(Android.Net.Uri uri, Android.Database.ContentObserver observer)
        {
            List<Android.Database.ContentObserver> targets;
            lock (_observers)
                targets = _observers.Where(o => o.Uri.ToString() == uri.ToString() && o.Observer != observer).Select(o => o.Observer).ToList();
            foreach (var target in targets)
                target.OnChange(false);
        }
    }
}

namespace Android.Database
{
    public class ContentObserver
    {
        public ContentObserver(Android.OS.Handler handler) { }

        public virtual void OnChange(bool selfChange) { }
    }
}

namespace Android.Net
{
    public class Uri
    {
        private readonly string _value;

        private Uri(string value)
        {
            _value = value;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => _value;
    }
}
