/*
 * Configuration supplying the name and the value of the data upload API key.
 */
namespace DALSAFEN.Mobile.Modules.Locate.Common.Models
{
    public interface ILocateConfig
    {
        string DataUploadApiKeyName { get; }
        string DataUploadApiKeyValue { get; }
    }
}
