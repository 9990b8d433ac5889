/*
 * Describes an issue together with its activity history and implements IIssueWithActivity. The
 * constructor is marked with System.Text.Json's JsonConstructor attribute. It takes the activity
 * list as concrete DomainIssueActivity items and stores it in the interface-typed Activity
 * property. The other properties are plain settable fields for status, times, people, source and
 * links.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Shared.Mobile.Framework.Common.Converters;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Api.DomainModels
{
  internal class DomainIssueWithActivity : IIssueWithActivity
  {
    /// <summary>
    /// Taking List&lt;DomainIssueActivity&gt; lets the activity entries be built as a concrete
    /// type, even though Activity is declared as an interface sequence.
    /// </summary>
    [JsonConstructor]
    public DomainIssueWithActivity(List<DomainIssueActivity> activity)
    {
      Activity = activity;
    }
    public int Id { get; set; }

    public string Name { get; set; }
    public int StatusId { get; set; }
    public string StatusText { get; set; }
    public DateTimeOffset CreatedOn { get; set; }
    public DateTimeOffset LastUpdatedOn { get; set; }
    public DateTimeOffset LastActivityOn { get; set; }
    public string OperatorText { get; set; }
    public string AssetText { get; set; }
    public string SourceName { get; set; }
    public int SourceId { get; set; }
    public int SourceSystemId { get; set; }
    public long? SourceDetailId { get; set; }
    public string SourceDetailText { get; set; }
    public string MechanicText { get; set; }
    public string BranchText { get; set; }
    public string IconUrl { get; set; }
    public string MechanicSignatureUrl { get; set; }
    public DateTimeOffset? MechanicSignedOn { get; set; }
    public string InspectionStage { get; set; }
    /// <summary>
    /// Holds the list passed to the constructor, but has a public setter so it can be replaced
    /// afterwards.
    /// </summary>
    public IEnumerable<IIssueActivity> Activity { get; set; }
  }
}
