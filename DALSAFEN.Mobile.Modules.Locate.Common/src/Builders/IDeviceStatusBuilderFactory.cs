/*
 * Supplies device status builders through a single GetBuilder method.
 */
namespace DALSAFEN.Mobile.Modules.Locate.Common.Builders
{
    public interface IDeviceStatusBuilderFactory
    {
        IDeviceStatusBuilder GetBuilder();
    }
}
