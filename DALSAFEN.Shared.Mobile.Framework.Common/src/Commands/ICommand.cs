namespace DALSAFEN.Shared.Mobile.Framework.Common.Commands
{
    /// <summary>
    /// Marks a command: the request a command handler carries out.
    /// </summary>
    public interface ICommand
    {
    }
}
