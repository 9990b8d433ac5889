/*
 * Carries the outcome of an inspection-history download for one core asset. Every property reads
 * and writes the Data dictionary inherited from BaseMessage, so a received IMessage with a
 * matching Action is read in place rather than copied. The creating constructor stamps the current
 * UTC time and stores the inspections as plain IMessage items, and Inspections wraps them again on
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler;

namespace DALSAFEN.Mobile.Modules.Common.Messages
{
    public class DownloadAssetInspectionHistoryCompleteMessage : BaseMessage
    {
        public const string ACTION = "DALSAFEN.Mobile.Modules.Common.Messages.DownloadAssetInspectionHistoryCompleteMessage";
        const string CORE_ASSET_ID = "CORE_ASSET_ID";
        const string TIMESTAMP = "TIMESTAMP";
        const string INSPECTION_LIST = "INSPECTION_LIST";
        
        public DownloadAssetInspectionHistoryCompleteMessage(IMessage message) :base(message){ }
        /// <summary>
        /// Passing null to the base leaves a fresh empty dictionary, because null?.Action never
        /// equals ACTION; the setters below then fill it.
        /// </summary>
        public DownloadAssetInspectionHistoryCompleteMessage(Guid coreAssetId, IEnumerable<InspectionCompletedMessage> inspections) :base(null) 
        {
            CoreAsssetId = coreAssetId;
            Timestamp = DateTimeOffset.UtcNow;
            // A null list stores null here, which Inspections later reads as an empty sequence.
            SetValue(INSPECTION_LIST, inspections?.Cast<IMessage>());
        }

        public override string Action => ACTION;

        public Guid? CoreAsssetId
        {
            get { return GetValue<Guid?>(CORE_ASSET_ID); }
            set { SetValue(CORE_ASSET_ID, value); }
        }

        public DateTimeOffset Timestamp
        {
            get { return GetValue<DateTimeOffset>(TIMESTAMP); }
            set { SetValue(TIMESTAMP, value); }
        }

        /// <summary>
        /// Any missing key, null value or value that is not an IEnumerable&lt;IMessage&gt; gives an
        /// empty sequence, never null. Select is lazy, so each enumeration builds new wrappers over
        /// the same nested Data.
        /// </summary>
        public IEnumerable<InspectionCompletedMessage> Inspections => (Data.ContainsKey(INSPECTION_LIST) ? 
            (Data[INSPECTION_LIST] as IEnumerable<IMessage>)?.Select(message => new InspectionCompletedMessage(message)) : null) ?? Enumerable.Empty<InspectionCompletedMessage>();
    }
}
