/*
 * Describes a request to start an inspection on one asset: asset identity, template, trailer
 * details, trip id and branch. Each property is a typed view over one key of the inherited Data
 * dictionary, so values set here travel with the message. Reads fall back to default(T) when a key
 * is missing and convert string values through BaseMessage.GetValue.
 */
using System;
using DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler;

namespace DALSAFEN.Mobile.Modules.Common.Messages
{
    public class InspectionRequestMessage : BaseMessage
    {
        public const string ACTION = "DALSAFEN.Mobile.Modules.Common.InspectionRequestMessage";
        public const string ActionName = ACTION;
        const string CORE_ASSET_ID = "CORE_ASSET_ID";
        const string ASSET_NAME = "ASSET_NAME";
        const string TEMPLATE_ID = "TEMPLATE_ID";
        const string TRAILER_NUMBER = "TRAILER_NUMBER";
        const string IS_TRAILER = "IS_TRAILER";
        const string IS_POST_TRIP = "IS_POST_TRIP";
        const string BRANCH_NAME = "BRANCH_NAME";
        const string TRIP_ID = "TRIP_ID";

        /// <summary>
        /// Data is adopted only when message.Action equals the most-derived Action, so a subclass
        /// built from a plain request message starts empty.
        /// </summary>
        public InspectionRequestMessage(IMessage message) : base(message){}
        public override string Action => ACTION;

        /// <summary>
        /// Stored under the TRIP_ID key even though the property has another name; other readers
        /// must use that key.
        /// </summary>
        public Guid? HoursOfServiceAssetTripId
        {
            get { return GetValue<Guid?>(TRIP_ID); }
            set { SetValue(TRIP_ID, value); }
        }

        /// <summary>
        /// Reads null when the key is missing; a string Guid is converted by the Guid converter.
        /// </summary>
        public Guid? CoreAsssetId
        {
            get { return GetValue<Guid?>(CORE_ASSET_ID); }
            set { SetValue(CORE_ASSET_ID, value); }
        }

        public string AssetName
        {
            get { return GetValue<string>(ASSET_NAME); }
            set { SetValue(ASSET_NAME, value); }
        }

        /// <summary>
        /// A missing key reads 0.
        /// </summary>
        public int InspectionTemplateId
        {
            get { return GetValue<int>(TEMPLATE_ID); }
            set { SetValue(TEMPLATE_ID, value); }
        }

        public string TrailerNumber
        {
            get { return GetValue<string>(TRAILER_NUMBER); }
            set { SetValue(TRAILER_NUMBER, value); }
        }

        /// <summary>
        /// A missing key reads false; a pushed string such as "True" is converted by the Boolean
        /// converter.
        /// </summary>
        public bool IsTrailer
        {
            get { return GetValue<bool>(IS_TRAILER); }
            set { SetValue(IS_TRAILER, value); }
        }

        /// <summary>
        /// Like IsTrailer, reads false when the key is missing.
        /// </summary>
        public bool IsPostTrip
        {
            get { return GetValue<bool>(IS_POST_TRIP); }
            set { SetValue(IS_POST_TRIP, value); }
        }

        public string BranchName
        {
            get { return GetValue<string>(BRANCH_NAME); }
            set { SetValue(BRANCH_NAME, value); }
        }
    }
}
