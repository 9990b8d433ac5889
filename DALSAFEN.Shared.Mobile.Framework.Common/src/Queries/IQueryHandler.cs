namespace DALSAFEN.Shared.Mobile.Framework.Common.Queries
{
    /// <summary>
    /// Marks every query handler, so registration can find them by assembly.
    /// </summary>
    public interface IQueryHandler
    {
    }
}
