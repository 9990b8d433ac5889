/*
 * Plain data holder pairing an app name with a message and an info URL.
 */
namespace DALSAFEN.Shared.Mobile.Framework.Common.Models
{
    public class AppMessage
    {
        public string AppName { get; set; }
        public string Message { get; set; }
        public string AppInfoUrl { get; set; }
    }
}
