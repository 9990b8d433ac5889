namespace DALSAFEN.Shared.Mobile.Framework.Common.Commands
{
    /// <summary>
    /// Marks every command handler, so registration can find them by assembly.
    /// </summary>
    public interface ICommandHandler
    {
    }
}
