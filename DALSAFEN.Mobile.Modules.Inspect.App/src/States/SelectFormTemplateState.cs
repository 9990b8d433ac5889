/*
 * Handles the operator picking an inspection form template. It fetches the full template and stops
 * with an alert if the template has no components, otherwise it stores the template in the shared
 * inspect context and decides where the flow goes next. Compliance templates that block on ongoing
 * issues are checked against past inspections of the selected asset, and a block sends the
 * operator back. For compliance templates, an unverified prior inspection with failed checkbox
 * checkpoints goes to sign-off first; otherwise a new inspection is built and the flow moves on to
 * performing it. SettingViewModelAsync must run first so the selection event reaches the handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.App.ViewModels;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.FormTemplates;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.FormTemplates;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Inspections;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;
using DALSAFEN.Shared.Mobile.Framework.Common.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.Modules.Inspect.App.States
{
	internal class SelectFormTemplateState :
		BaseApplicationState,
		IStateViewModel<SelectFormTemplateViewModel>
	{
		/// <summary>
		/// Supplies the unverified prior inspection, which is consulted only for compliance
		/// templates.
		/// </summary>
		private readonly IUnverifiedInspectionService _priorInspectionService;
		/// <summary>
		/// Shared inspect context: this state writes SelectedFormTemplate, InspectionComplete and
		/// ActiveInspection, and reads SelectedAsset.
		/// </summary>
		private readonly IInspectContextAccessor _contextAccessor;
		private readonly IInspectionFactory _inspectionFactory;
		private readonly ISecurityContextAccessor _securityContextAccessor;
		/// <summary>
		/// Queried only when a template blocks inspections for ongoing issues.
		/// </summary>
		private readonly IInspectionHistoryService _inspectionHistoryService;
		private readonly IFormTemplateService _formTemplateService;
        private readonly IPopUpService _popUpService;

		public SelectFormTemplateState(
			IInspectContextAccessor contextAccessor,
			IInspectionFactory inspectionFactory,
			IUnverifiedInspectionService priorInspectionService,
			ISecurityContextAccessor securityContextAccessor,
            IPopUpService popUpService,
			IInspectionHistoryService inspectionHistoryService,
			IFormTemplateService formTemplateService)
		{
			this._contextAccessor = contextAccessor;
			this._priorInspectionService = priorInspectionService;
			this._inspectionFactory = inspectionFactory;
		    this._popUpService = popUpService;
            this._securityContextAccessor = securityContextAccessor;
            this._inspectionHistoryService = inspectionHistoryService;
			this._formTemplateService = formTemplateService;
		}

        public override async Task SettingViewModelAsync(IViewModel viewModel)
        {
            await base.SettingViewModelAsync(viewModel);

            // Only a SelectFormTemplateViewModel gets the handler; with any other view model,
            // selections go unhandled.
            if (this.CurrentViewModel is SelectFormTemplateViewModel vm)
            {
                vm.OnFormTemplateSelected += FormTemplateSelected;
            }
        }

        /// <summary>
        /// Runs the whole selection flow while the view model shows loading. Any exception is
        /// logged and swallowed, and the finally clears IsLoading on every exit, including the
        /// early returns.
        /// </summary>
        private async Task FormTemplateSelected(object source, ViewModelEventArgs e)
        {
            IViewModel currentViewModel = this.CurrentViewModel;

            if (currentViewModel is SelectFormTemplateViewModel selectViewModel)
            {
                try
                {
                    selectViewModel.IsLoading = true;

                    // The event info carries a template whose Id is used to fetch the full
                    // template, which then replaces it.
                    IFormTemplate template = e.GetInfo() as IFormTemplate;
                    Log.Info($"SelectFormTemplateState - Operator selected template {template?.Name} [{template.Id}]");

                    //get complete form template from API
                    template = await _formTemplateService.GetFormTemplateAsync(template.Id);

                    // A missing template or an empty component list ends the flow without touching
                    // the context. ExpectedComponentCount separates a failed download (for
                    // example, 5 expected and 0 received) from a form that really has none (0
                    // expected).
                    if (template?.Components == null || !template.Components.Any())
                    {
                            if(template?.ExpectedComponentCount > 0)
                            {
                                await _popUpService.DisplayAlert("Inspection Form Issue", "Failed to download inspection components. Please try again", "Ok");
                            }    
                            else
                            {
                                await _popUpService.DisplayAlert("Inspection Form Issue", "The inspection form you are trying to use has no components. Please contact your Account Administrator.", "Ok");
                            }
                            
                            return; //break chain here
                     }

                    // Stored before the checks below because TransitionToPerformInspection reads
                    // the template back from the context.
                    _contextAccessor.SelectedFormTemplate = template;

                    _contextAccessor.InspectionComplete = false; // Reset the value each time the user selects a template

                    //Need to check if there are any ongoing issues for this asset before continuing
                    if (await HasUnresolvedIssues(template))
                    {
                        // A blocked template shows the alert and returns to the previous state, so
                        // no inspection is created.
                        await _popUpService.DisplayAlert("Ongoing Issues", "Issue(s) from a previous inspection are ongoing. Please contact your Maintenance team.", "Back");
                        await this.StateContext.TransitionToPreviousAsync(true);
                        return;
                    }
                        
                    // Only compliance templates consult the prior unverified inspection; all other
                    // templates go straight to a new inspection.
                    if (template.IsComplianceTemplate)
                    {
                        //Had this been an exception, we would need to verify the previous inspection
                        var priorInspection = await _priorInspectionService.GetUnverifiedInspectionAsync();
                        // A null prior inspection or null components yields false through the ??
                        // fallback. Only checkbox checkpoints whose IsFailed is true count, so a
                        // null IsFailed is not a failure.
                        bool hasFailures = priorInspection?.Components?
                                .SelectMany(component => component.Checkpoints)?
                                .Any(checkpoint => checkpoint.Type == CheckpointType.Checkbox && checkpoint.IsFailed == true) ?? false;
                        // Passing true in SignOffPriorInitialData makes the sign-off state compute
                        // HasFailures from the inspection rather than forcing it off.
                        if (hasFailures)
                        {
                            //Show sign off window
                            await StateContext.TransitionToAsync<SignOffPriorInspectionState>(new SignOffPriorInitialData(priorInspection, true), false);
                        }
                        else
                        {       
                            await TransitionToPerformInspection();
                        }
                    }
                    else
                    {
                        await TransitionToPerformInspection();
                    }
                }
                catch(Exception ex)
                {
                    Log.Error($"FormTemplateSelected Exception: {ex}");
                }
                finally
                {
                    selectViewModel.IsLoading = false;
                }
            }
        }

        /// <summary>
        /// Builds a new inspection from the template held in the context and the current security
        /// user, makes it the active inspection, then moves to the perform state. The context
        /// template must already be set before this is called.
        /// </summary>
        private async Task TransitionToPerformInspection()
        {
            //get selected form template from context
            var template = _contextAccessor.SelectedFormTemplate;

            //get new inspection object for template and operator from factory
            var newInspection = _inspectionFactory.CreateNewInspection(template, _securityContextAccessor.User);

            //pass to context
            _contextAccessor.ActiveInspection = newInspection;

            Log.Info($"SelectFormTemplateState - Starting inspection on asset " +
                $"{_contextAccessor?.SelectedAsset?.Name} [{_contextAccessor?.SelectedAsset?.Id}] " +
                $"for inspection template {template?.Name} [{template.Id}]");

            //state transition to perform inspection state
            await StateContext.TransitionToAsync<PerformInspectionState>(null, false);
        }

        /// <summary>
        /// Returns true at the first unresolved issue found on any component, checkpoint or
        /// checkpoint dependency of any past inspection of the selected asset with this template.
        /// Templates that are not compliance templates, or that lack
        /// ShouldBlockInspectionsForOngoingIssues, skip the lookup and return false. Null
        /// collections are treated as empty.
        /// </summary>
        private async Task<bool> HasUnresolvedIssues(IFormTemplate template)
        {
            if (template.IsComplianceTemplate && template.ShouldBlockInspectionsForOngoingIssues)
            {
                IEnumerable<IInspection> pastInspections = await _inspectionHistoryService.GetInspectionsForAssetAndTemplate(_contextAccessor.SelectedAsset, template);
                foreach (IInspection inspection in pastInspections ?? Enumerable.Empty<IInspection>())
                {
                    foreach (IInspectionComponent component in inspection.Components ?? Enumerable.Empty<IInspectionComponent>())
                    {
                        if (IssueIsUnresolved(component.IssueWithActivity)) return true;
                        foreach (IInspectionCheckpointWithDependencies checkpoint in component.Checkpoints ?? Enumerable.Empty<IInspectionCheckpointWithDependencies>())
                        {
                            if (IssueIsUnresolved(checkpoint.IssueWithActivity)) return true;
                            foreach (IInspectionCheckpoint dependency in checkpoint?.Dependencies ?? Enumerable.Empty<IInspectionCheckpoint>())
                            {
                                if (IssueIsUnresolved(dependency.IssueWithActivity)) return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
        bool IssueIsUnresolved(IIssueWithActivity issue)
        {
            // New and in-progress issues count as unresolved, any other status as resolved. A null
            // issue compares false against both, so it never blocks.
            if(issue?.StatusId == Models.KnownIssueStatus.InProgress || issue?.StatusId == Models.KnownIssueStatus.New)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
