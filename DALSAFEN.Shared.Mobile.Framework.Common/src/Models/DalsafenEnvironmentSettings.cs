/*
 * Stored environment choice, API instance and app-config flag; a null ApiInstance is read back as
 * the default.
 */
namespace DALSAFEN.Shared.Mobile.Framework.Common.Models
{
    public class DalsafenEnvironmentSettings
    {
        public DalsafenEnvironment Environment { get; set; }
        public bool AllowAppConfigSettings { get; set; }
        public int? ApiInstance { get; set; }
    }
}
