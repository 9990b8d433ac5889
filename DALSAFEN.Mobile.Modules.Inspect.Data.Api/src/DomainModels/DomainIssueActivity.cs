/*
 * Plain data holder implementing IIssueActivity: one entry's text, author, creation time, avatar
 * and image links, and whether it is an action.
 */
using System;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Api.DomainModels
{
  internal class DomainIssueActivity : IIssueActivity
  {
    public string Text { get; set; }
    public DateTimeOffset CreatedOn { get; set; }
    public string CreatedBy { get; set; }
    public string AvatarUrl { get; set; }
    public string ImageUrl { get; set; }
    public bool IsAction { get; set; }
  }
}
