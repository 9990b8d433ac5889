using System;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Views.Popups;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels.Popups
{
    /// <summary>
    /// Adds a shipping document to the current duty day, or changes the one given as
    /// CurrentDocument.
    /// </summary>
    internal class AddEditShippingDocumentsViewModel : BaseViewModel, IViewModelFor<AddEditShippingDocumentsView>
    {
        private readonly IShippingDocumentsService _documentsService;
        private IShippingDocument _currentDocument;

        /// <summary>
        /// The document being edited; null adds a new one.
        /// </summary>
        public IShippingDocument CurrentDocument
        {
            get => _currentDocument;
            set
            {
                _currentDocument = value;
                ShippingDocumentsText = value?.Documents;
            }
        }

        public string ShippingDocumentsText
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public ICommand SaveCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        public AddEditShippingDocumentsViewModel(IShippingDocumentsService documentsService)
        {
            _documentsService = documentsService;

            SaveCommand = new LoggingCommand(Save, "User saved shipping document", this);
            CancelCommand = new LoggingCommand(Cancel, "User canceled shipping document", this);
        }

        private async void Save()
        {
            // A blank document is not saved.
            if (IsLoading || string.IsNullOrWhiteSpace(ShippingDocumentsText))
                return;

            IsLoading = true;
            try
            {
                if (CurrentDocument == null)
                {
                    await _documentsService.AddShippingDocumentsAsync(ShippingDocumentsText.Trim());
                }
                else
                {
                    var newDocument = new ShippingDocument
                    {
                        Id = CurrentDocument.Id,
                        DriverLogDutyDate = CurrentDocument.DriverLogDutyDate,
                        CreationTimestamp = CurrentDocument.CreationTimestamp,
                        OperatorId = CurrentDocument.OperatorId,
                        Documents = ShippingDocumentsText.Trim()
                    };
                    await _documentsService.UpdateShippingDocumentsAsync(CurrentDocument, newDocument);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            finally
            {
                IsLoading = false;
            }

            await Navigator.PopAsync(this);
        }

        private async void Cancel()
        {
            await Navigator.PopAsync(this);
        }

        /// <summary>
        /// The changed copy handed to the service next to the original.
        /// </summary>
        private class ShippingDocument : IShippingDocument
        {
            public Guid Id { get; set; }
            public DateTime DriverLogDutyDate { get; set; }
            public DateTimeOffset CreationTimestamp { get; set; }
            public string Documents { get; set; }
            public int OperatorId { get; set; }
        }
    }
}
