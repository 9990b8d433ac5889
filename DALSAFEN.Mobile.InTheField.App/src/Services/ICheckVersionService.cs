/*
 * Callers that go through this interface get these default bounds, since C# takes optional values
 * from the declared type.
 */
namespace DALSAFEN.Mobile.InTheField.App.Services
{
    public interface ICheckVersionService
    {
        bool CheckIsBetaVersion(string version, string min = "4.0.0", string max = "4.1.0");
    }
}
