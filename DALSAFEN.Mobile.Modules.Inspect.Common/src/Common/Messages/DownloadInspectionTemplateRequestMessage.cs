/*
 * Asks for one inspection template by id; the id is kept in the inherited Data dictionary.
 */
using System;
using DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler;

namespace DALSAFEN.Mobile.Modules.Common.Messages
{
    public class DownloadInspectionTemplateRequestMessage : BaseMessage
    {
        public const string ACTION = "DALSAFEN.Mobile.Modules.Common.Messages.DownloadInspectionTemplateRequestMessage";
        public const string ActionName = ACTION;
        const string TEMPLATE_ID = "TEMPLATE_ID";

        /// <summary>
        /// Starts from an empty dictionary, because null never matches ACTION.
        /// </summary>
        public DownloadInspectionTemplateRequestMessage() : base(null) { }
        public DownloadInspectionTemplateRequestMessage(IMessage message) : base(message) { }
        public override string Action => ACTION;

        public int InspectionTemplateId
        {
            // A missing key reads 0; a string value, as push data arrive, goes through the int
            // converter.
            get { return GetValue<int>(TEMPLATE_ID); }
            set { SetValue(TEMPLATE_ID, value); }
        }
    }
}
