/*
 * Asks to show the inspection history of one asset, carrying the selected day and a history
 * cut-off; all three values live in the inherited Data dictionary.
 */
using System;
using DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler;

namespace DALSAFEN.Mobile.Modules.Common.Messages
{
	public class ViewAssetInspectionHistoryMessage : BaseMessage
	{
		const string CORE_ASSET_ID = "CORE_ASSET_ID";
		const string SELECTED_DATE = "SELECTED_DATE";
		const string MAX_HISTORY_DATETIME = "MAX_HISTORY_DATETIME";

		public Guid? CoreAssetId
		{
			get => GetValue<Guid?>(CORE_ASSET_ID);
			set {SetValue(CORE_ASSET_ID, value); }
		}

		/// <summary>
		/// Typed DateTime, unlike the DateTimeOffset cut-off below; a missing key reads
		/// DateTime.MinValue.
		/// </summary>
		public DateTime SelectedDate
		{
			get => GetValue<DateTime>(SELECTED_DATE);
			set { SetValue(SELECTED_DATE, value); }
		}

		public DateTimeOffset MaxHistoryDateTime
		{
			get => GetValue<DateTimeOffset>(MAX_HISTORY_DATETIME);
			set { SetValue(MAX_HISTORY_DATETIME, value); }
		}

		public override string Action => ACTION;

		public const string ACTION = "DALSAFEN.Mobile.Modules.Common.Messages.ViewAssetInspectionHistoryMessage";

		/// <summary>
		/// Only constructor; a null message or another Action leaves Data empty.
		/// </summary>
		public ViewAssetInspectionHistoryMessage(IMessage message) : base(message) { }
	}
}
