using System;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels
{
    /// <summary>
    /// Represents an Issue and an Activity.
    /// </summary>
    internal class IssueActivity
    {
        /// <summary>
        /// Gets or sets the issue identifier.
        /// </summary>
        /// <value>The issue identifier.</value>
        public int IssueId { get; set; }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the created on.
        /// </summary>
        /// <value>The created on.</value>
        public DateTimeOffset CreatedOn { get; set; }

        /// <summary>
        /// Gets or sets the created by.
        /// </summary>
        /// <value>The created by.</value>
        public string CreatedBy { get; set; }

        /// <summary>
        /// Gets or sets the avatar URL.
        /// </summary>
        /// <value>The avatar URL.</value>
        public string AvatarUrl { get; set; }

        /// <summary>
        /// Gets or sets the image URL.
        /// </summary>
        /// <value>The image URL.</value>
        public string ImageUrl { get; set; }

        /// <summary>
        /// Gets or sets whether this is an action (versus a comment).
        /// </summary>
        /// <value><c>true</c> if this instance is action; otherwise, <c>false</c>.</value>
        public bool IsAction { get; set; }
    }
}
