/*
 * Loads inspection form templates, downloading from the online source and keeping a local copy. A
 * single template is fetched online, retried once if it has fewer components than the stored copy
 * expects, saved locally, and then read back from the local store; the caller gets that local copy
 * even when the online call fails. Before listing templates for an asset, a purge of invalid
 * asset-to-template mappings runs once per app version. A boolean application property, keyed by
 * the version string, records whether that purge has been done.
 */
using DALSAFEN.Mobile.Modules.Inspect.Common.Commands;
using DALSAFEN.Mobile.Modules.Inspect.Common.Queries;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.FormTemplates;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.FormTemplates;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;
using System;

using Queries = DALSAFEN.Mobile.Modules.Inspect.Common.Queries;
using Commands = DALSAFEN.Mobile.Modules.Inspect.Common.Commands;

namespace DALSAFEN.Mobile.Modules.Inspect.Business.Services.FormTemplates
{
    internal class FormTemplateService : IFormTemplateService
    {
        #region Private Fields

        // ApplicationProperty key for storing this value (bool) via IApplicationPropertiesManager, based on appInfo.version
        private const string COMPLETED_INVALID_ASSET_TEMPLATE_MAP_PURGE = "DALSAFEN.Mobile.Modules.Inspect.Business.Services.FormTemplates.FormTemplateService.COMPLETED_INVALID_ASSET_TEMPLATE_MAP_PURGE";

        /// <summary>
        /// Serves the template list for GetAllFormTemplatesAsync; the single-template lookups use
        /// the separate online and local handlers below.
        /// </summary>
        private IOnlineThenLocalQueryHandler<IGetFormTemplatesQuery, IEnumerable<IFormTemplate>> _templateQueryHandler;
        private IOnlineQueryHandler<Queries.GetFormTemplateByIdQuery, IFormTemplate> _onlineTemplateByIdQueryHandler;
        private ILocalQueryHandler<Queries.GetFormTemplateByIdQuery, IFormTemplate> _localTemplateByIdQueryHandler;
        private ILocalCommandHandler<SaveEntityCommand<IEnumerable<IFormTemplate>>> _localSaveTemplateCommandHandler;
        private IAppInfoService _appInfoService;
        private IApplicationPropertiesManager<bool> _applicationPropertiesManager;
        private ILocalCommandHandler<Commands.PurgeInvalidAssetToTemplateMappingsCommand> _purgeInvalidAssetToTemplateMappingsCommandHandler;

        #endregion


        public FormTemplateService(IOnlineThenLocalQueryHandler<IGetFormTemplatesQuery, IEnumerable<IFormTemplate>> templateQueryHandler, 
            IOnlineQueryHandler<Queries.GetFormTemplateByIdQuery, IFormTemplate> onlineTemplateByIdQueryHandler,
            ILocalQueryHandler<Queries.GetFormTemplateByIdQuery, IFormTemplate> localTemplateByIdQueryHandler,
            ILocalCommandHandler<SaveEntityCommand<IEnumerable<IFormTemplate>>> localSaveTemplateCommandHandler,
            IAppInfoService appInfoService,
            IApplicationPropertiesManager<bool> applicationPropertiesManager,
            ILocalCommandHandler<Commands.PurgeInvalidAssetToTemplateMappingsCommand> purgeInvalidAssetToTemplateMappingsCommandHandler)
        {
            _templateQueryHandler = templateQueryHandler;
            _onlineTemplateByIdQueryHandler = onlineTemplateByIdQueryHandler;
            _localSaveTemplateCommandHandler = localSaveTemplateCommandHandler;
            _localTemplateByIdQueryHandler = localTemplateByIdQueryHandler;
            _appInfoService = appInfoService;
            _applicationPropertiesManager = applicationPropertiesManager;
            _purgeInvalidAssetToTemplateMappingsCommandHandler = purgeInvalidAssetToTemplateMappingsCommandHandler;
        }

        public Task<IEnumerable<IFormTemplate>> GetAllFormTemplatesAsync(int assetId)
        {
            PurgeInvalidAssetToTemplateMappingsOncePerAppVersion();
            // The second argument sets SkipComponents to true, so the list is requested without
            // template components. The purge above is started but not awaited, because an async
            // void method cannot be awaited, so this query may run before the purge finishes.
            IGetFormTemplatesQuery query = new FormTemplateQuery(assetId, true);
            return _templateQueryHandler.HandleAsync(query);
        }

        public async Task<IFormTemplate> GetFormTemplateAsync(int templateId)
        {
            // first update local copy from online query
            IFormTemplate formTemplate = null;
            var query = new Queries.GetFormTemplateByIdQuery { FormTemplateId = templateId };
            var onlineResult = await _onlineTemplateByIdQueryHandler.HandleAsync(query);
            // A null result counts as unsuccessful through the ?? false, so nothing is saved and
            // the method falls through to the local read.
            if (onlineResult?.IsSuccessful ?? false)
            {
                if (onlineResult.Result != null)    // if asset has no inspection assigned, then onlineResult.Result == null
                {
                    // for some reason (server code bug?) sometimes form template is blank on first query after appearance of SAS certificate
                    // associated with a subscription.  this appears to clean up the issue quite nicely.
                    formTemplate = await _localTemplateByIdQueryHandler?.HandleAsync(query);
                    if (formTemplate?.ExpectedComponentCount > 0)
                    {
                        // For example, if the stored copy expects 5 components and the download
                        // has 3, then 3 < 5 and the download is retried. If Components is null,
                        // the lifted comparison with null is false, so there is no retry.
                        if (onlineResult.Result.Components?.Count() < formTemplate.ExpectedComponentCount)
                        {
                            Log.Warning(string.Format("FormTemplateService | While downloading inspection template {0} [{1}], ", formTemplate.Name, templateId) +
                                string.Format("found {0} components, but expected {1}, ", onlineResult.Result.Components?.Count(), formTemplate.ExpectedComponentCount) +
                                "re-trying download.");
                            // There is only one retry, and its result replaces the first whatever
                            // its component count, so a second short download is still saved.
                            onlineResult = await _onlineTemplateByIdQueryHandler.HandleAsync(query);
                        }
                    }
                }
                // Checked again because the retry may have failed or returned no template.
                if (onlineResult?.IsSuccessful ?? false)
                {
                    if (onlineResult.Result != null)    // if asset has no inspection assigned, then onlineResult.Result == null
                    {
                        // The save command takes a collection, so the single template is wrapped
                        // in a one-element array.
                        var command = new SaveEntityCommand<IEnumerable<IFormTemplate>>(new[] { onlineResult.Result }, query);
                        await _localSaveTemplateCommandHandler.HandleAsync(command);
                    }
                }
            }

            // later, retrieve copy from local store
            formTemplate = await _localTemplateByIdQueryHandler?.HandleAsync(query);
            if (formTemplate?.ExpectedComponentCount > 0)
            {
                // A short local template is only logged and is still returned.
                if (formTemplate?.Components?.Count() < formTemplate?.ExpectedComponentCount)
                {
                    Log.Warning(string.Format("FormTemplateService | Local inspection template {0} [{1}] ", formTemplate.Name, templateId) +
                        string.Format("found {0} components, but expected {1}", formTemplate?.Components?.Count(), formTemplate?.ExpectedComponentCount));
                }
            }
            return formTemplate;
        }

        // purge invalid asset template maps where assetId==0 first time only after upgrade to new app version
        public async void PurgeInvalidAssetToTemplateMappingsOncePerAppVersion()
        {
            // The version string is appended to the key, so each app version gets its own flag and
            // the purge runs again after an upgrade.
            string purgedThisVersionKey = COMPLETED_INVALID_ASSET_TEMPLATE_MAP_PURGE + _appInfoService.FriendlyVersionString;
            bool alreadyPurgedThisVersion = _applicationPropertiesManager.Load(purgedThisVersionKey);

            if (!alreadyPurgedThisVersion)
            {
                try
                {
                    // The flag is saved only after the purge completes. If the purge throws, the
                    // catch logs the error and leaves the flag unset, so the next call tries
                    // again.
                    await _purgeInvalidAssetToTemplateMappingsCommandHandler.HandleAsync(new Commands.PurgeInvalidAssetToTemplateMappingsCommand());
                    await _applicationPropertiesManager.SaveAsync(purgedThisVersionKey, true);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to purge local asset to template mappings where asset is 0");
                }
            }
            else
            {
                Log.Verbose($"FormTemplateService | Already purged invalid asset template mappings for {_appInfoService.FriendlyVersionString}");
            }
        }

        /// <summary>
        /// A query object that carries the asset id and the component-skip flag to the list
        /// handler.
        /// </summary>
        private class FormTemplateQuery : IGetFormTemplatesQuery
        {
            public int AssetId { get; private set; }
            public bool SkipComponents { get; private set; }

            public FormTemplateQuery(int assetId, bool skipComponents = false)
            {
                AssetId = assetId;
                SkipComponents = skipComponents;
            }
        }

    }
}
