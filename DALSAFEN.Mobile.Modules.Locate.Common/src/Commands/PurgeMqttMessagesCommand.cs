/*
 * Command giving a cutoff time; recorded MQTT messages created before it are the ones to purge.
 */
using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.Locate.Common.Commands
{
    public class PurgeMqttMessagesCommand : ICommand
    {
        public DateTimeOffset PurgeMessagesCreatedBefore { get; set; }
    }
}
