// Stand-in for Xamarin.Essentials.Launcher and Browser: the headless phone has no other app or browser to open.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task<bool> CanOpenAsync(string uri) => Task.FromResult(false);
        public static Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(false);
        public static Task OpenAsync(string uri) => Task.CompletedTask;
        public static Task OpenAsync(Uri uri) => Task.CompletedTask;
        public static Task<bool> TryOpenAsync(Uri uri) => Task.FromResult(false);
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred = 0,
        External = 1
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri) => Task.CompletedTask;
        public static Task OpenAsync(Uri uri) => Task.CompletedTask;
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode) => Task.CompletedTask;
        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode) => Task.CompletedTask;
    }
}
