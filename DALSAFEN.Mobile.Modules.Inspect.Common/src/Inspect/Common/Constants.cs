/*
 * Module-wide constants: a scope string and a history retention of 15 days.
 */
namespace DALSAFEN.Mobile.Modules.Inspect.Common
{
    public class Constants
    {
        public const string Inspect_Module_Scope = "inspect:module";
        public const int DaysToKeepInspectionHistory = 15;
    }
}
