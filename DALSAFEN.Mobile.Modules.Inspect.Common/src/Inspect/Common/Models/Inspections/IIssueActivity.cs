/*
 * One entry in an issue's activity feed: text, author, time, images and an action flag.
 */
using System;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections
{
    public interface IIssueActivity
    {
        string Text { get; set; }
        DateTimeOffset CreatedOn { get; set; }
        string CreatedBy { get; set; }
        string AvatarUrl { get; set; }
        string ImageUrl { get; set; }
        bool IsAction { get; set; }
    }
}
