/*
 * Reports whether a version string falls in the half-open range from min up to but not including
 * max; with the defaults, "4.0.0" and "4.0.9" return true and "4.1.0" returns false.
 */
namespace DALSAFEN.Mobile.InTheField.App.Services
{
    public class CheckVersionService : ICheckVersionService
    {
        public bool CheckIsBetaVersion(string version, string min = "4.0.0", string max = "4.1.0")
        {
               var minVersion = new System.Version(min);
               var maxVersion = new System.Version(max);
               var currentVersion = new System.Version(version);
            
            if (currentVersion.CompareTo(minVersion) >= 0 && currentVersion.CompareTo(maxVersion) < 0)
            {
                return true;
            }
            return false;
        }
    }
}
