/*
 * Extends the inspection request payload with completion time, operator id and inspection id, in
 * the same Data dictionary as the inherited request keys.
 */
using System;
using DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler;

namespace DALSAFEN.Mobile.Modules.Common.Messages
{
    public class InspectionCompletedMessage : InspectionRequestMessage
    {
        public const string ACTION = "DALSAFEN.Mobile.Modules.Common.InspectionCompletedMessage";
        const string INSPECTION_COMPLETED_TIMESTAMP = "INSPECTION_COMPLETED_TIMESTAMP";
        const string OPERATOR_ID = "OPERATOR_ID";
        const string INSPECTION_ID = "INSPECTION_ID";
        public InspectionCompletedMessage() : base(null) { }
        /// <summary>
        /// BaseMessage compares message.Action with the most-derived Action, which is this class's
        /// ACTION, so only a completed message's data is adopted; an InspectionRequestMessage
        /// passed here gives empty Data.
        /// </summary>
        public InspectionCompletedMessage(IMessage message) : base (message){}
        public override string Action => ACTION;

        public DateTimeOffset InspectionCompletedTimestamp
        {
            // A missing key reads default(DateTimeOffset), not null.
            get { return GetValue<DateTimeOffset>(INSPECTION_COMPLETED_TIMESTAMP); }
            set { SetValue(INSPECTION_COMPLETED_TIMESTAMP, value); }
        }

        public int OperatorId
        {
            // Missing keys read 0 for both ids, which cannot be told apart from a stored 0.
            get { return GetValue<int>(OPERATOR_ID); }
            set { SetValue(OPERATOR_ID, value); }
        }

        public int InspectionId
        {
            get { return GetValue<int>(INSPECTION_ID); }
            set { SetValue(INSPECTION_ID, value); }
        }
    }
}
