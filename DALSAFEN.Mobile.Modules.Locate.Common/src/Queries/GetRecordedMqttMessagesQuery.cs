/*
 * Query type with no members; the type alone identifies the request.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Locate.Common.Queries
{
    public class GetRecordedMqttMessagesQuery : IQuery
    {
    }
}
