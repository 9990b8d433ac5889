using AutoMapper;
using DALSAFEN.Shared.HoursOfService.Common.Enums;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api;

public partial class MappingProfile : Profile
{
    // added to resolve the disparity between the backend values and the mobile enum
    private HosDefaultLoggingExemption? ConvertBackendLoggingExemptionId(int? enumId)
    {
        if (!enumId.HasValue)
        {
            return null;
        }

        // Backend id 0 maps to Unknown and 1 to AdverseDrivingConditions; the mobile enum's own
        // numeric values are not used.
        switch (enumId.GetValueOrDefault())
        {
            case 0:
                return HosDefaultLoggingExemption.Unknown;
            case 1:
                return HosDefaultLoggingExemption.AdverseDrivingConditions;
        }

		// Any other id yields null, same as a missing id.
		return null;
	}
}
