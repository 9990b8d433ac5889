/*
 * Shared string constants: the module's scope identifier and three labels for a service's enabled,
 * disabled or unknown state.
 */
namespace DALSAFEN.Mobile.Modules.Locate.Common
{
    public class Constants
    {
        public const string Location_Module_Scope = "locate:module";
        public const string Service_Enabled = "Enabled";
        public const string Service_Disabled = "Disabled";
        public const string Service_Unknown = "Unknown";
    }
}
