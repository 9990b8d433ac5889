/*
 * A Xamarin.Forms control that captures a signature on a pad and saves it as a PNG file whose path
 * it exposes through the two-way LocalImageFile property. The start command clears the pad and
 * raises IsSigning. Complete either saves a new file or, for a blank pad, clears the path; cancel
 * only closes the pad. Replacing the path through the property setter also deletes the file that
 * was held before, so only the latest signature is kept on disk.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views.Controls.PerformInspection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignatureEntry : ContentView
    {
        /// <summary>
        /// Each command is created on its first read and cached, so bindings always get the same
        /// instance.
        /// </summary>
        private ICommand _controlStartCommand;
        private ICommand _controlCancelCommand;
        private ICommand _controlCompleteCommand;

        public ICommand ControlStartCommand
        {
            get { return _controlStartCommand ?? (_controlStartCommand = new Command(async (arg) => { await DoControlStart(arg); })); }
        }

        public ICommand ControlCancelCommand
        {
            get { return _controlCancelCommand ?? (_controlCancelCommand = new Command(async (arg) => { await DoControlCancel(arg); })); }
        }

        public ICommand ControlCompleteCommand
        {
            get
            {
                return _controlCompleteCommand ?? (_controlCompleteCommand = new Command(async (arg) => { await DoControlComplete(arg); }));
            }
        }

        /// <summary>
        /// The checkpoint's own LocalImageFile is read only when the binding context changes, to
        /// show a signature saved earlier.
        /// </summary>
        public static BindableProperty CheckpointProperty =
            BindableProperty.Create("Checkpoint",
                typeof(IInspectionCheckpoint),
                typeof(SignatureEntry),
                defaultValue: null,
                defaultBindingMode: BindingMode.OneWay);
        public IInspectionCheckpoint Checkpoint
        {
            get
            {
                return (IInspectionCheckpoint)GetValue(CheckpointProperty);
            }
            set { SetValue(CheckpointProperty, value); }
        }

        public static BindableProperty IsSigningProperty =
            BindableProperty.Create("IsSigning",
                typeof(Boolean),
                typeof(SignatureEntry),
                defaultValue: null,
                defaultBindingMode: BindingMode.OneWay);
        public Boolean IsSigning
        {
            get
            {
                return (Boolean)GetValue(IsSigningProperty);
            }
            set { SetValue(IsSigningProperty, value); }
        }

        public static BindableProperty HasSignedProperty =
            BindableProperty.Create("HasSigned",
                typeof(Boolean),
                typeof(SignatureEntry),
                defaultValue: null,
                defaultBindingMode: BindingMode.OneWay);
        public Boolean HasSigned
        {
            get
            {
                return (Boolean)GetValue(HasSignedProperty);
            }
            set { SetValue(HasSignedProperty, value); }
        }

        /// <summary>
        /// Two-way, so a path set by DoControlComplete flows back to whatever the property is bound
        /// to.
        /// </summary>
        public static BindableProperty LocalImageFileProperty =
            BindableProperty.Create("LocalImageFile",
                typeof(string),
                typeof(SignatureEntry),
                defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay);
        public string LocalImageFile
        {
            get
            {
                return (string)GetValue(LocalImageFileProperty);
            }
            set {
                // The old path is read before SetValue so its file can be deleted once the new one
                // is shown. For example, going from a.png to b.png shows b.png, stores it, then
                // deletes a.png. Setting null clears the image and deletes a.png.
                var previousValue = (string)GetValue(LocalImageFileProperty);
                this.DisplayImage.Source = string.IsNullOrWhiteSpace(value) ? null : ImageSource.FromFile(value);
                SetValue(LocalImageFileProperty, value);
                DeleteLocalFile(previousValue);
            }
        }

        public SignatureEntry()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Only the image source is set here, not LocalImageFile, so the prefilled file is
            // never deleted by this step.
            if (Checkpoint != null)
            {
                // This will prefill any previous saved signatures
                this.DisplayImage.Source = string.IsNullOrWhiteSpace(Checkpoint.LocalImageFile) ? null : ImageSource.FromFile(Checkpoint.LocalImageFile);
            }
        }

        private Task DoControlStart(object arg)
        {
            // Clearing first drops strokes left from any earlier session before the pad is shown.
            this.signatureView.Clear();
            this.IsSigning = true;
            return Task.CompletedTask;
        }

        private Task DoControlCancel(object arg)
        {
            CloseSignaturePad();
            return Task.CompletedTask;
        }

        private async Task DoControlComplete(object arg)
        {
            // Completing with nothing drawn counts as removing the signature: the null path
            // deletes any earlier file and HasSigned goes back to false.
            if (this.signatureView.IsBlank)
            {
                LocalImageFile = null;
                SetInitialSignButtonAppearance();
                CloseSignaturePad();
                return;
            }

            var signatureDirectory = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Signatures");
            // CreateDirectory does nothing if the folder already exists, so this is needed only on
            // first use.
            Directory.CreateDirectory(signatureDirectory);

            // A fresh GUID name gives every save its own file, so the previous file can be deleted
            // without clashing with the new one.
            var filename = System.IO.Path.Combine(signatureDirectory, $"{Guid.NewGuid()}.png");

            using (Stream imageStream =
                await this.signatureView.GetImageStreamAsync(SignaturePad.Forms.SignatureImageFormat.Png))
            {
                // Both streams are closed before the path is published below, so the image is
                // fully written when the display loads it.
                using (FileStream fileStream = File.Open(filename, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    await imageStream.CopyToAsync(fileStream);
                }
            }
            this.LocalImageFile = filename;

            SetClearSignatureButtonAppearance();
            CloseSignaturePad();
        }

        /// <summary>
        /// Both flags cleared: no pad open and no signature held.
        /// </summary>
        private void SetInitialSignButtonAppearance()
        {
            this.IsSigning = false;
            this.HasSigned = false;
        }

        /// <summary>
        /// Pad closed with a signature held.
        /// </summary>
        private void SetClearSignatureButtonAppearance()
        {
            this.IsSigning = false;
            this.HasSigned = true;
        }

        /// <summary>
        /// Cancel comes here alone, so the stored path and HasSigned keep their earlier values.
        /// </summary>
        private void CloseSignaturePad()
        {
            this.IsSigning = false;
            this.signatureView.Clear();
        }

        private void DeleteLocalFile(string fileName)
        {
            // A blank path or a missing file is skipped, so clearing an empty signature does
            // nothing on disk.
            if (!string.IsNullOrWhiteSpace(fileName) && File.Exists(fileName))
            {
                WriteDebugMessage($"Delete temporary image file[{fileName}]");
                File.Delete(fileName);
            }
        }

        private void WriteDebugMessage(string message)
        {
            // The message carries the checkpoint's Prompt, so Checkpoint has to be set by the time
            // a file is deleted.
            Console.WriteLine($"[CameraEntry]++++++[{this.Checkpoint.Prompt}] [{message}]");
        }
    }
}
