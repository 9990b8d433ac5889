namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    /// <summary>
    /// The outcome of sending an office request's status: the request as the server returned it,
    /// whether it was already obsolete, whether the upload went through and whether there were
    /// conflicts.
    /// </summary>
    public class OfficeRequestUploadResult
    {
        public IOfficeRequest Result { get; }
        public bool Obsolete { get; }
        public bool UploadSuccessful { get; }
        public bool HadConflicts { get; }

        public OfficeRequestUploadResult(IOfficeRequest result, bool obsolete, bool uploadSuccessful, bool hadConflicts)
        {
            Result = result;
            Obsolete = obsolete;
            UploadSuccessful = uploadSuccessful;
            HadConflicts = hadConflicts;
        }
    }
}
