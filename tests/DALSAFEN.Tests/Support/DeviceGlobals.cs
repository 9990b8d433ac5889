using Xunit;

namespace DALSAFEN.Tests.Support
{
    /// <summary>
    /// Tests that change process-wide device state (connectivity, the signed-in session, the log
    /// sinks) run in this collection, alone.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class DeviceGlobals
    {
        public const string Name = "Device globals";
    }
}
