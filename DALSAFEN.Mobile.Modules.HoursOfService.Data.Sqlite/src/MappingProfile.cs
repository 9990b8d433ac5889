/*
 * Registers AutoMapper conversions between hours-of-service domain interfaces, commands and
 * messages and the SQLite table record classes, with some pairs mapped in both directions. Members
 * not named in a map are copied by matching property names. Ignored members are ones the source
 * has no value for, such as local keys, owner ids and sync flags, and they keep their default for
 * other code to set. Lists of entry ids are stored as one comma-separated string, through the two
 * private helpers at the end of the class.
 */
using System;
using System.Collections.Generic;
using AutoMapper;
using DALSAFEN.Mobile.Modules.Common.Messages;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.DomainModels;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite
{
    /// <summary>
    /// The <see cref="AutoMapper.Profile"/> used when converting hours of service objects to and from their stored records.
    /// </summary>
    public class MappingProfile : Profile
    {
        /// <summary>
        /// Each CreateMap call only registers a type pair. AutoMapper applies these maps once the
        /// profile is added to a mapper configuration, and mapping a pair not listed here fails at
        /// runtime.
        /// </summary>
        public MappingProfile()
        {
            // UserId and LocalId are storage keys with no source value, so they are ignored and
            // stay at their defaults.
            CreateMap<IMotorCarrier, MotorCarrierForOperatorRecord>()
                .ForMember(carrierRecord => carrierRecord.UserId, options => options.Ignore())
                .ForMember(carrierRecord => carrierRecord.LocalId, options => options.Ignore());

            CreateMap<IMotorCarrierVehicle, MotorCarrierVehicleRecord>();

            CreateMap<IVehicleHistoryEntry, VehicleHistoryRecord>()
                .ForMember(record => record.Id, options => options.Ignore())
                .ForMember(record => record.DriverId, options => options.Ignore());

            // Flattens the optional WorkLocation into four nullable columns. A null WorkLocation
            // gives null in all four. The casts to double? and int? let each conditional yield
            // null.
            CreateMap<HosRuleSetBase, HosRuleSetRecord>()
                .ForMember(record => record.Timestamp, options => options.Ignore())
                .ForMember(record => record.VehicleId, options => options.Ignore())
                .ForMember(record => record.Id, options => options.Ignore())
                .ForMember(record => record.WorkLocation_Latitude, options => options.MapFrom(y => y.WorkLocation != null ? (double?)y.WorkLocation.Latitude : null))
                .ForMember(record => record.WorkLocation_Longitude, options => options.MapFrom(y => y.WorkLocation != null ? (double?)y.WorkLocation.Longitude : null))
                .ForMember(record => record.WorkLocation_Name, options => options.MapFrom(y => y.WorkLocation != null ? y.WorkLocation.Name : null))
                .ForMember(record => record.WorkLocation_RadiusInFeet, options => options.MapFrom(y => y.WorkLocation != null ? (int?)y.WorkLocation.RadiusInFeet : null));

            // The reverse map does not rebuild WorkLocation from the flattened columns. That
            // member and the status collections keep whatever the destination already holds.
            CreateMap<HosRuleSetRecord, HosRuleSetBase>()
                .ForMember(record => record.WorkLocation, options => options.Ignore())
                .ForMember(record => record.WorkLocationLandmark, options => options.Ignore())
                .ForMember(record => record.TimeZoneInfo, options => options.Ignore())
                .ForMember(record => record.RestBreakStatuses, options => options.Ignore())
                .ForMember(record => record.ShiftResetStatuses, options => options.Ignore())
                .ForMember(record => record.CycleResetStatuses, options => options.Ignore())
                .ForMember(record => record.OnDutyStatuses, options => options.Ignore())
                .ForMember(record => record.RequiresRestBreakStatuses, options => options.Ignore());

            // IDriverLogEntry is also mapped to AssignmentEntryRecord and
            // DriveTimeAssignmentLogEntryRecord below, and each map ignores that record's own key,
            // parent and flag columns.
            CreateMap<IDriverLogEntry, DriverLogEntryRecord>()
                .ForMember(x => x.IsSynced, o => o.Ignore())
                .ForMember(x => x.CanEdit, o => o.Ignore());

            CreateMap<IDriversLicense, DriversLicenseRecord>()
                .ForMember(x => x.Created, o => o.Ignore());

            CreateMap<IDriverLogEntry, AssignmentEntryRecord>()
                .ForMember(x => x.Id, o => o.Ignore())
                .ForMember(x => x.IsDeleted, o => o.Ignore())
                .ForMember(x => x.ParentId, o => o.Ignore());

            // The stored EventCode is mapped into the event's Status.
            CreateMap<DriverLogEntryRecord, DomainSessionStatusEvent>()
                .ForMember(record => record.Status, options => options.MapFrom(x => x.EventCode));
            // AutomaticallyRecorded is true only when RecordOrigin equals
            // HosRecordOrigin.AutomaticallyRecorded. Every other origin gives false.
            CreateMap<DriverLogEntryRecord, DomainDriverDutyStatusEvent>()
                .ForMember(record => record.AutomaticallyRecorded, options => options.MapFrom(x => x.RecordOrigin == HosRecordOrigin.AutomaticallyRecorded))
                .ForMember(record => record.Status, options => options.MapFrom(x => x.EventCode));
            // IgnitionOn is true only for EventCode 1 or 2; a code of 3 gives false. Status is
            // ignored in this map.
            CreateMap<DriverLogEntryRecord, DomainEnginePowerStatusEvent>()
                .ForMember(record => record.IgnitionOn, options => options.MapFrom(x => x.EventCode == 1 || x.EventCode == 2))
                .ForMember(record => record.Status, options => options.Ignore());
            
            CreateMap<IClaimedShiftDutyException, ClaimedShiftDutyExceptionRecord>()
                .ForMember(x => x.Id, opts => opts.Ignore())
                .ForMember(x => x.OperatorId, opts => opts.Ignore())
                .ForMember(x => x.IsSynced, opts => opts.Ignore())
                .ForMember(x => x.ExceptionId, opts => opts.Ignore());
            // Unlike the interface map above, OperatorId and IsSynced are not ignored, so they are
            // filled by matching names on the command.
            CreateMap<SaveClaimedShiftDutyExceptionCommand, ClaimedShiftDutyExceptionRecord>()
                .ForMember(x => x.Id, opts => opts.Ignore())
                .ForMember(x => x.ExceptionId, opts => opts.Ignore());

            // Flattens the nested state, licence type and driver into their ids and display name.
            // IsCurrent is set to true for every record built from this command.
            CreateMap<SaveDriverLicenseCommand, CachedDriversLicenseRecord>()
                .ForMember(x => x.State, opts =>
                    opts.MapFrom(source => source.IssuingState.Id))
                .ForMember(x => x.TypeId, opts =>
                    opts.MapFrom(source => source.DriverLicenseType.Id))
                .ForMember(x => x.TypeName, opts =>
                    opts.MapFrom(source => source.DriverLicenseType.DisplayName))
                .ForMember(x => x.OperatorId, opts =>
                    opts.MapFrom(source => source.Driver.Id))
                .ForMember(x => x.Number, opts =>
                    opts.MapFrom(source => source.DriversLicenseNumber))
                .ForMember(x => x.ExpirationDate, opts =>
                    opts.MapFrom(source => source.Expiration))
                .ForMember(x => x.IsCurrent, opts =>
                    opts.MapFrom(source => true))
                .ForMember(x => x.Id, opts => opts.Ignore());

            // LocalId and OperatorId are storage columns with no source value, so they are
            // ignored.
            CreateMap<IDutyDay, DutyDayRecord>()
                .ForMember(x => x.LocalId, opts => opts.Ignore())
                .ForMember(x => x.OperatorId, opts => opts.Ignore());

            CreateMap<IDriverLogEditEntry, DriverLogEditEntryRecord>()
                .ForMember(x => x.EditRequestId, opts => opts.Ignore())
                .ForMember(x => x.IsSynced, opts => opts.Ignore())
                .ForMember(x => x.RecordId, opts => opts.Ignore())
                .ForMember(x => x.CanEdit, opts => opts.Ignore());

            // ShippingNumberChanged is a string inequality test. "A" and "B" give true, and two
            // nulls give false. Entries is ignored and must be filled separately.
            CreateMap<DriverLogEditRequestRecord, DomainEditRequest>()
                .ForMember(x => x.Entries, options => options.Ignore())
                .ForMember(x => x.ShippingNumberChanged, options => 
                    options.MapFrom(source => source.OldShippingNumber != source.NewShippingNumber));

            // Convention-only maps: every member is matched by name.
            CreateMap<IDriverLogEditRequestGroup, DriverLogEditRequestRecord>();

            CreateMap<DriverLogEditEntryRecord, IDriverLogEditEntry>();

            CreateMap<IUnassignedOperationRecord, UnassignedOperationTimeRecord>();

            // AddedEntries and DeletedEntries are ignored, so the assignment's entry lists are not
            // copied into this record.
            CreateMap<IDriveTimeAssignment, DriveTimeAssignmentRecord>()
                .ForMember(x => x.AddedEntries, options => options.Ignore())
                .ForMember(x => x.DeletedEntries, opts => opts.Ignore());
            CreateMap<IDriverLogEntry, DriveTimeAssignmentLogEntryRecord>()
                .ForMember(x => x.Id, opts => opts.Ignore())
                .ForMember(x => x.IsSynced, opts => opts.Ignore())
                .ForMember(x => x.CanEdit, opts => opts.Ignore())
                .ForMember(x => x.ParentAssignmentId, opts => opts.Ignore());

            // The record's Timestamp takes the command's ExceededOn value, and Id is left at its
            // default.
            CreateMap<MarkAirMileExemptionAsExceededCommand, AirMileExemptionExceededRecord>()
                .ForMember(x => x.Id, opts => opts.Ignore())
                .ForMember(x => x.Timestamp, opts => opts.MapFrom(y => y.ExceededOn));

            // Each id collection becomes one string. For example, two Guids a and b are stored as
            // "a,b".
            CreateMap<IOperatorEdit, OperatorEditRecord>()
                .ForMember(x => x.Id, options => options.Ignore())
                .ForMember(x => x.DeletedEntryIds, options => options.MapFrom(y => SerializeGuids(y.DeletedEntryIds)))
                .ForMember(x => x.InsertedEntryIds, options => options.MapFrom(y => SerializeGuids(y.InsertedEntryIds)))
                .ForMember(x => x.ModifiedEntryIds, options => options.MapFrom(y => SerializeGuids(y.ModifiedEntryIds)))
                .ForMember(x => x.OriginalEntryIds, options => options.MapFrom(y => SerializeGuids(y.OriginalEntryIds)));

            // Reverse of the map above. Each stored string is split back into Guids by
            // DeserializeGuids.
            CreateMap<OperatorEditRecord, IOperatorEdit>()
                .ForMember(x => x.DeletedEntryIds, options => options.MapFrom(y => DeserializeGuids(y.DeletedEntryIds)))
                .ForMember(x => x.InsertedEntryIds, options => options.MapFrom(y => DeserializeGuids(y.InsertedEntryIds)))
                .ForMember(x => x.ModifiedEntryIds, options => options.MapFrom(y => DeserializeGuids(y.ModifiedEntryIds)))
                .ForMember(x => x.OriginalEntryIds, options => options.MapFrom(y => DeserializeGuids(y.OriginalEntryIds)));

            // OperatorId and OperatorName become the user's Id and Name. Scopes, image URL and
            // token are not stored, so they are left unset.
            CreateMap<KnownOperatorTableRecord, IUser>()
                .ForMember(x => x.Id, options => options.MapFrom(y => y.OperatorId))
                .ForMember(x => x.Name, options => options.MapFrom(y => y.OperatorName))
                .ForMember(x => x.MobileGroupScopes, options => options.Ignore())
                .ForMember(x => x.ImageUrl, options => options.Ignore())
                .ForMember(x => x.Token, options => options.Ignore())
                .ForMember(x => x.UserScopes, options => options.Ignore());

            // Maps the completed-inspection message by matching names only.
            CreateMap<InspectionCompletedMessage, CompletedInspectionRecord>();
        }

        /// <summary>
        /// Guid.ToString uses the hyphenated form, which has no commas, so joining on "," can be
        /// split back without ambiguity. An empty collection gives "".
        /// </summary>
        private static string SerializeGuids(IEnumerable<Guid> ids)
        {
            return string.Join(",", ids);
        }

        private static IEnumerable<Guid> DeserializeGuids(string source)
        {
            var guids = new List<Guid>();
            // A null source falls back to an empty array. An empty string splits into one empty
            // element that fails to parse. Both cases return an empty list.
            foreach (var s in source?.Split(',') ?? Array.Empty<string>())
            {
                // Elements that are not valid Guids are skipped without error. For example,
                // "x,<valid guid>" yields one Guid.
                if (Guid.TryParse(s, out var guid))
                {
                    guids.Add(guid);
                }
            }
            // The result keeps the order in which the ids appeared in the string.
            return guids;
        }
    }
}
