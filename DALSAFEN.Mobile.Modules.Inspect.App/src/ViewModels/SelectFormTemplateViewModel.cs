/*
 * Loads the form templates for the currently selected asset, keeps those that expect at least one
 * component, sorts them by name and filters them by a search on the name. OnAppearing and
 * RefreshCommand both go through RefreshTemplateList, which replaces AllFormTemplates. That setter
 * and the SearchFilter setter both raise FilteredFormTemplates, so the bound list is recomputed
 * from the current collection and search text. Choosing a template raises OnFormTemplateSelected
 * with the template as the event argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.Inspect.App.Views;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.FormTemplates;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.FormTemplates;
using DALSAFEN.Shared.Mobile.Framework.Common.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.Modules.Inspect.App.ViewModels
{
    /// <summary>
    /// View model for choosing an inspection form for the selected asset, with a name filter.
    /// </summary>
    internal class SelectFormTemplateViewModel : BaseViewModel, IViewModelFor<SelectFormTemplateView>
    {
        public AsyncEvent<ViewModelEventArgs> OnFormTemplateSelected;

        private readonly IFormTemplateService _formTemplateService;
        private readonly IInspectContextAccessor _contextAccessor;

        public ICommand RefreshCommand { get; set; }

        public ObservableCollection<IFormTemplate> AllFormTemplates
        {
            get => base.GetValue<ObservableCollection<IFormTemplate>>();
            set
            {
                base.SetValue(value);
                // FilteredFormTemplates is computed from this collection, so without this
                // notification the view would keep showing the list from before a refresh.
                OnPropertyChanged(nameof(FilteredFormTemplates));
            }
        }

        public string SearchFilter
        {
            get => base.GetValue<string>();
            set
            {
                base.SetValue(value);
                // Unlike a debounced search, every change to the text refilters at once.
                OnPropertyChanged(nameof(FilteredFormTemplates));
            }
        }

        public IEnumerable<IFormTemplate> FilteredFormTemplates
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(SearchFilter))
                {
                    // Matching ignores case. Templates are assumed to have a non-null Name.
                    var filtered = AllFormTemplates?.Where(template =>
                        template.Name.ToLower().Contains(SearchFilter.ToLower())
                    ).ToList();
                    return filtered;
                }

                // With no search text the full collection is returned as is, and it may be null
                // before the first load.
                return AllFormTemplates;
            }
        }

        public SelectFormTemplateViewModel(IFormTemplateService formTemplateService, IInspectContextAccessor contextAccessor)
        {
            _formTemplateService = formTemplateService;
            _contextAccessor = contextAccessor;

            RefreshCommand = new LoggingCommand(async () => { await RefreshTemplateList(); }, "User requested to refresh template list", this);
        }

        /// <summary>
        /// This is async void, so callers cannot await it. RefreshTemplateList catches its own
        /// exceptions, so none escape here.
        /// </summary>
        public async override void OnAppearing()
        {
            base.OnAppearing();

            await RefreshTemplateList();
        }

        public Task SelectFormTemplate(IFormTemplate formTemplate)
        {
            // With no subscriber a completed task is returned, so callers can always await the
            // result.
            return OnFormTemplateSelected?.InvokeAsync(this, new ViewModelEventArgs(formTemplate)) ?? Task.CompletedTask;
        }

        private async Task RefreshTemplateList()
        {
            try
            {
                base.IsLoading = true;
                // Passes 0 as the asset id when no asset has been selected.
                var formTemplates = await _formTemplateService.GetAllFormTemplatesAsync(_contextAccessor?.SelectedAsset?.Id ?? 0);
                // The pattern "is > 0" is false for null, so templates with counts 0, null and 2
                // leave only the one with 2. A null result from the service makes the collection
                // constructor throw, which the catch logs while the previous list stays.
                AllFormTemplates = new ObservableCollection<IFormTemplate>(
                    formTemplates?.Where(f => f.ExpectedComponentCount is > 0)?.OrderBy(f => f.Name)
                );
            }
            catch (Exception ex)
            {
                Log.Error($"RefreshTemplateList Exception: {ex}");
            }
            finally
            {
                // Cleared in finally so the loading state also ends after a failed load.
                base.IsLoading = false;
            }
        }
    }
}
