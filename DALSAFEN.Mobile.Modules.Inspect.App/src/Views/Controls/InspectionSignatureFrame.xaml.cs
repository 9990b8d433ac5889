/*
 * A signature-pad frame that reports results to its host through two bindable commands.
 * ControlCancelCommand clears the pad and runs CancelCommand with no argument.
 * ControlCompleteCommand renders the signature as PNG bytes, clears the pad, then passes the bytes
 * to CompleteCommand.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Windows.Input;
using System.Threading.Tasks;
using System.IO;
using SignaturePad.Forms;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InspectionSignatureFrame : Frame
    {
        /// <summary>
        /// Starts as null; when set, DoControlCancel runs it with a null parameter.
        /// </summary>
        public static BindableProperty CancelCommandProperty =
            BindableProperty.Create(nameof(CancelCommand), typeof(ICommand), typeof(InspectionSignatureFrame));

        public ICommand CancelCommand
        {
            get
            {
                return (ICommand)GetValue(CancelCommandProperty);
            }
            set
            {
                SetValue(CancelCommandProperty, value);
            }
        }

        /// <summary>
        /// When set, DoControlComplete runs it with the PNG bytes as its parameter.
        /// </summary>
        public static BindableProperty CompleteCommandProperty =
            BindableProperty.Create(nameof(CompleteCommand), typeof(ICommand), typeof(InspectionSignatureFrame));


        public ICommand CompleteCommand
        {
            get
            {
                return (ICommand)GetValue(CompleteCommandProperty);
            }
            set
            {
                SetValue(CompleteCommandProperty, value);
            }
        }

        private ICommand _controlCancelCommand;
        public ICommand ControlCancelCommand
        {
            get
            {
                // Created on first read and cached, so every later read returns the same instance;
                // the command argument is passed through but never used.
                return _controlCancelCommand ?? (_controlCancelCommand = new Command(async (arg) => { await DoControlCancel(arg); }));
            }
        }

        private ICommand _controlCompleteCommand;
        public ICommand ControlCompleteCommand
        {
            get
            {
                return _controlCompleteCommand ?? (_controlCompleteCommand = new Command(async (arg) => { await DoControlComplete(arg); }));
            }
        }

        public InspectionSignatureFrame()
        {
            InitializeComponent();
        }



        private async Task DoControlCancel(object arg)
        {
            await Task.CompletedTask;
            // The pad is cleared before the host is told, even when no CancelCommand is bound.
            signatureView.Clear();
            if (CancelCommand != null)
                CancelCommand.Execute(null);
        }



        private async Task DoControlComplete(object arg)
        {
            byte[] byteArray = null;
            // If no stream comes back, the method returns early: the pad is not cleared and the
            // host is not called.
            using (var stream = await signatureView.GetImageStreamAsync(SignatureImageFormat.Png))
            {
                if (stream == null)
                {
                    return;
                }
                using (var reader = new BinaryReader(stream))
                {
                    // Reads the whole stream in one call, using its length to size the array.
                    byteArray = reader.ReadBytes((int)stream.Length);
                };
            }
            signatureView.Clear();
            if (null != byteArray)
            {
                // With no CompleteCommand bound, the captured bytes are dropped after the pad is
                // cleared.
                if (CompleteCommand != null)
                    CompleteCommand.Execute(byteArray);
            }
        }
    }
}
