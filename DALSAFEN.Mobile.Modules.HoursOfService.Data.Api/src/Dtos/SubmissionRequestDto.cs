using System;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    /// <remarks>
    /// This class is internal by convention and is not explcitly
    /// marked as internal so it can be exposed via InternalsVisibleToAssembly
    /// to the tests assembly.  Change this back when this behavior can be resolved.
    /// </remarks>
    class SubmissionRequestDto
    {
        /// <summary>
        /// Gets or sets the start of the submission range.
        /// </summary>
        public DateTimeOffset StartingOn { get; set; }

        /// <summary>
        /// Gets or sets the end of the submission range.
        /// </summary>
        public DateTimeOffset EndingOn { get; set; }

        /// <summary>
        /// Gets or sets the submission type.
        /// </summary>
        public SubmissionTypeDto SubmissionType { get; set; }

        /// <summary>
        /// Gets or sets the ELD installation identifier.
        /// </summary>
        public string EldInstallationId { get; set; }

        /// <summary>
        /// Gets or sets the latitude.
        /// </summary>
        public decimal Latitude { get; set; }

        /// <summary>
        /// Gets or sets the longitude.
        /// </summary>
        public decimal Longitude { get; set; }

        /// <summary>
        /// Gets or sets the odometer.
        /// </summary>
        public decimal Odometer { get; set; }

        /// <summary>
        /// Gets or sets the engine hours.
        /// </summary>
        public decimal EngineHours { get; set; }

        /// <summary>
        /// Gets or sets the motor carrier identifier.
        /// </summary>
        public int MotorCarrierId { get; set; }

        /// <summary>
        /// Gets or sets the comment.
        /// </summary>
        public string Comment { get; set; }
    }
}
