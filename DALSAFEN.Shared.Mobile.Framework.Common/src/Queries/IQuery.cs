namespace DALSAFEN.Shared.Mobile.Framework.Common.Queries
{
    /// <summary>
    /// Marks a query: the request a query handler answers.
    /// </summary>
    public interface IQuery
    {
    }
}
