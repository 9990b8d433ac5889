/*
 * Answers form template queries through the shared online-then-local base class, handing it an
 * online query handler, a local query handler and a local save command for template lists; the
 * class adds no logic of its own.
 */
using System.Collections.Generic;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.FormTemplates;
using DALSAFEN.Mobile.Modules.Inspect.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Inspect.Business.QueryHandlers.FormTemplates
{
    internal class GetFormTemplatesQueryHandler : OnlineThenLocalQueryHandlerBase<IGetFormTemplatesQuery, IEnumerable<IFormTemplate>>
    {
        /// <summary>
        /// All three handlers are passed straight to the base constructor, so any behavior comes
        /// from the base class and the injected handlers.
        /// </summary>
        public GetFormTemplatesQueryHandler(IOnlineQueryHandler<IGetFormTemplatesQuery, IEnumerable<IFormTemplate>> onlineQueryHandler, 
                                            ILocalQueryHandler<IGetFormTemplatesQuery, IEnumerable<IFormTemplate>> localQueryHandler, 
                                            ILocalCommandHandler<SaveEntityCommand<IEnumerable<IFormTemplate>>> localSaveHandler) : base(onlineQueryHandler, localQueryHandler, localSaveHandler)
        {
        }
    }
}
