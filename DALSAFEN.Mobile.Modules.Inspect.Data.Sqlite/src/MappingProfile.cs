/*
 * Sets up AutoMapper maps between inspection issue and activity models, SQLite table rows, domain
 * issue types and the shared login user, all declared in the constructor of a single Profile.
 */
using AutoMapper;
using DALSAFEN.Mobile.Modules.Inspect.Common.Enums;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.DomainModels;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite
{
    /// <summary>
    /// Represent a mapping profile for the data layer to map domain models
    /// to table models and vice/versa.
    /// </summary>
    public class MappingProfile : Profile
    {
        /// <summary>
        /// Initializes a new <see cref="MappingProfile"/>
        /// </summary>
        public MappingProfile()
        {
            // ParentGuid is left at its default by this map, so the link to the parent inspection
            // is not filled from the issue.
            CreateMap<IIssueWithActivity, CompletedInspectionIssue>()
                .ForMember(x => x.ParentGuid,
                           y => y.Ignore());

            // IssueId is not filled from the source and keeps its default value.
            CreateMap<IIssueActivity, IssueActivity>()
                .ForMember(x => x.IssueId,
                           y => y.Ignore());

            // Activity is not filled from the table row by this map.
            CreateMap<CompletedInspectionIssue, DomainIssueWithActivity>()
                .ForMember(x => x.Activity,
                           y => y.Ignore());

            CreateMap<IssueActivity, DomainIssueActivity>();

            // Scopes and token are excluded, so they stay unset after mapping a stored user.
            CreateMap<User, LoginUser>()
                .ForMember(x => x.MobileGroupScopes, opt => opt.Ignore())
                .ForMember(x => x.UserScopes, opt => opt.Ignore())
                .ForMember(x => x.Token, opt => opt.Ignore());
        }
    }
}
