/*
 * Shows the shipping documents that the documents service reports as current, reloading them each
 * time the page appears and after an edit or delete. Add and edit both push the add/edit page;
 * edit hands over the document through the initializer, and add passes none. IsLoading starts true
 * in the constructor and is cleared by the first completed refresh.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Views;
using DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels.Popups;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels
{
    internal class ShippingDocumentsListViewModel : BaseViewModel, IViewModelFor<ShippingDocumentsListView>
    {
        public ICommand AddShippingDocumentCommand { get; set; }
        public ICommand EditShippingDocumentCommand { get; set; }
        public ICommand DeleteShippingDocumentCommand { get; set; }
        public ICommand RefreshDataCommand { get; set; }

        public IEnumerable<IShippingDocument> ShippingDocuments { get => GetValue<IEnumerable<IShippingDocument>>(); set => SetValue(value); }

        private readonly IShippingDocumentsService _documentsService;

        public ShippingDocumentsListViewModel( IShippingDocumentsService documentsService)
        {
            AddShippingDocumentCommand = new LoggingCommand(AddShippingDocument, "User tapped add shipping document", this);
            // The lambda awaits RefreshData, so the command waits for the reload to finish.
            RefreshDataCommand = new LoggingCommand(async () => await RefreshData(), "User tapped refresh data", this);
            DeleteShippingDocumentCommand = new LoggingCommand<IShippingDocument>(DeleteShippingDocument, "User tapped delete shipping document", this);
            EditShippingDocumentCommand = new LoggingCommand<IShippingDocument>(EditShippingDocument, "User tapped edit shipping document", this);
            _documentsService = documentsService;
            // Stays true until RefreshData first completes, so the list shows loading until data
            // arrives.
            IsLoading = true;
        }

        private async void EditShippingDocument(IShippingDocument document)
        {
            // RefreshData runs once the push task completes; OnAppearing also reloads when this
            // page is shown again.
            await Navigator.PushAsync<AddEditShippingDocumentsViewModel>(x => x.CurrentDocument = document, true);
            await RefreshData();

        }

        private async void DeleteShippingDocument(IShippingDocument document)
        {
            // Null-conditional access keeps logging from throwing on a null document.
            Log.Verbose($"Deleting {document?.Documents} from {document?.DriverLogDutyDate}");
            await _documentsService.DeleteShippingDocumentsAsync(document);
            await RefreshData();
        }

        public override async void OnAppearing()
        {
            Log.Verbose($"{nameof(ShippingDocumentsListViewModel)}.{nameof(OnAppearing)}()");
            base.OnAppearing();
            await RefreshData();
        }

        protected override async void NavigateBack(object args)
        {
            await Navigator.PopAsync(this, true);
        }

        /// <summary>
        /// Replaces the whole collection each time; the logged count falls back to 0 when the
        /// service returns null.
        /// </summary>
        private async Task RefreshData()
        {
            ShippingDocuments = await _documentsService.GetCurrentShippingDocumentsAsync();
            Log.Verbose($"{nameof(ShippingDocumentsListViewModel)} - Updated shipping documents. Displaying {ShippingDocuments?.Count() ?? 0} documents");
            IsLoading = false;
        }

        private async void AddShippingDocument()
        {
            // A null initializer leaves CurrentDocument unset, which opens the page for a new
            // document; the list reloads through OnAppearing on return.
            await Navigator.PushAsync<AddEditShippingDocumentsViewModel>(null, true);
        }
    }
}
