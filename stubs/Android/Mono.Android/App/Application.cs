// Stand-in for Android.App.Application (Mono.Android): the app's process-wide context. The device host creates it
// (the app's own subclass if it has one) and calls OnCreate through Instrumentation, as Android does at process start.
namespace Android.App
{
    public class Application : Android.Content.Context
    {
        private static Application _current;

        public Application()
        {
            _current = this;
        }

        /// <summary>The running application (created on first use when the host has not created one).</summary>
        public static Android.Content.Context Context => _current ?? new Application();

        public virtual void OnCreate() { }
    }
}
