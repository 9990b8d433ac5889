/*
 * Command describing a setting change by name and value, stamped with its time, the device
 * location and the battery level.
 */
using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;

namespace DALSAFEN.Mobile.Modules.Locate.Common.Commands
{
    public interface ISaveSettingChangeCommand : ICommand
    {
        string SettingName { get; }
        string Value { get; }
        DateTimeOffset Timestamp { get; }
        ILocation Location { get; }
        int BatteryLevel { get; }
    }
}
