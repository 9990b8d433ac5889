using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DALSAFEN.Tests.Support
{
    /// <summary>
    /// Once per test process: a device folder in the temp folder (HOME, so the app's personal
    /// folder HOME/Documents, which is also Xamarin.Essentials' data folder, lies there; deleted
    /// at exit), the headless
    /// Xamarin.Forms platform (Forms.Init) and an Application.
    /// </summary>
    public static class HeadlessForms
    {
        private static readonly object InitLock = new object();

        public static string DeviceFolder { get; private set; }

        public static void Init()
        {
            lock (InitLock)
            {
                if (Forms.IsInitialized && Application.Current != null)
                    return;

                DeviceFolder = Path.Combine(Path.GetTempPath(), "dalsafen-tests-" + Environment.ProcessId);
                Directory.CreateDirectory(Path.Combine(DeviceFolder, "Documents"));
                if (Environment.GetEnvironmentVariable("HOME") != DeviceFolder)
                {
                    Environment.SetEnvironmentVariable("HOME", DeviceFolder);
                    AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
                    {
                        try { Directory.Delete(DeviceFolder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
                    };
                }
                Forms.Init();
                if (Application.Current == null)
                    Application.Current = new Application();
            }
        }

        /// <summary>Runs the work on the main thread, as the phone runs UI work.</summary>
        public static Task OnMainThread(Func<Task> work)
        {
            Init();
            return Device.InvokeOnMainThreadAsync(work);
        }

        /// <summary>The elements under the element, depth first.</summary>
        public static IEnumerable<Element> Descendants(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                yield return child;
                foreach (var descendant in Descendants(child))
                    yield return descendant;
            }
        }
    }
}
