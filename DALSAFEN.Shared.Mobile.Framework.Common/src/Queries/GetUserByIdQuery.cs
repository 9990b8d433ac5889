/*
 * Query carrying only the numeric id of the user to fetch.
 */
namespace DALSAFEN.Shared.Mobile.Framework.Common.Queries
{
    public class GetUserByIdQuery : IQuery
    {
        public int Id { get; set; }
    }
}
