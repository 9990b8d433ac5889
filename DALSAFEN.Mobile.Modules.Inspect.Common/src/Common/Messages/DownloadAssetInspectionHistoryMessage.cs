/*
 * Asks for the inspection history of one core asset, bounded by a cut-off time; both values live
 * in the inherited Data dictionary under fixed keys.
 */
using System;
using DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler;

namespace DALSAFEN.Mobile.Modules.Common.Messages
{
    public class DownloadAssetInspectionHistoryMessage : BaseMessage
    {
        public const string ACTION = "DALSAFEN.Mobile.Modules.Common.Messages.DownloadAssetInspectionHistoryMessage";
        public const string ActionName = ACTION;
        const string CORE_ASSET_ID = "CORE_ASSET_ID";
        const string MAX_HISTORY_DATETIME = "MAX_HISTORY_DATETIME";

        /// <summary>
        /// A null message, or one whose Action differs, leaves Data empty, so CoreAsssetId reads
        /// null and MaxHistoryDateTime reads default(DateTimeOffset).
        /// </summary>
        public DownloadAssetInspectionHistoryMessage(IMessage message) : base(message){}
        public override string Action => ACTION;
      
        public Guid? CoreAsssetId
        {
            get { return GetValue<Guid?>(CORE_ASSET_ID); }
            set { SetValue(CORE_ASSET_ID, value); }
        }

        public DateTimeOffset MaxHistoryDateTime
        {
            get { return GetValue<DateTimeOffset>(MAX_HISTORY_DATETIME); }
            set { SetValue(MAX_HISTORY_DATETIME, value); }
        }
    }
}
