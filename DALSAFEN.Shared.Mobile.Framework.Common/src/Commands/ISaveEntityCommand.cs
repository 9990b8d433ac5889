namespace DALSAFEN.Shared.Mobile.Framework.Common.Commands
{
    /// <summary>
    /// A command that saves one entity.
    /// </summary>
    public interface ISaveEntityCommand<T> : ICommand
    {
        T Data { get; set; }
    }
}
