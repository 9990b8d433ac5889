// Part of the device host: the system dialogs Xamarin.Forms asks the platform for (DisplayAlert, DisplayActionSheet,
// DisplayPromptAsync); the phone shows them on top of the app until a button is tapped.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DALSAFEN.StubDevice
{
    public class Dialog
    {
        private string _input;

        public string Title { get; private set; }
        public string Message { get; private set; }
        public List<string> Buttons { get; } = new List<string>();
        public bool HasInput { get; private set; }
        private Action<string> Answer { get; set; }

        /// <summary>Listens for the dialogs pages ask for; each one is passed to show.</summary>
        public static void Subscribe(object subscriber, Action<Dialog> show)
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, args) =>
            {
                var dialog = new Dialog { Title = args.Title, Message = args.Message };
                if (args.Accept != null)
                    dialog.Buttons.Add(args.Accept);
                dialog.Buttons.Add(args.Cancel);
                dialog.Answer = button => args.SetResult(button == args.Accept);
                show(dialog);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, args) =>
            {
                var dialog = new Dialog { Title = args.Title };
                if (args.Buttons != null)
                    dialog.Buttons.AddRange(args.Buttons);
                if (args.Destruction != null)
                    dialog.Buttons.Add(args.Destruction);
                if (args.Cancel != null)
                    dialog.Buttons.Add(args.Cancel);
                dialog.Answer = args.SetResult;
                show(dialog);
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(subscriber, Page.PromptSignalName, (page, args) =>
            {
                var dialog = new Dialog { Title = args.Title, Message = args.Message, HasInput = true, _input = args.InitialValue };
                dialog.Buttons.Add(args.Accept);
                dialog.Buttons.Add(args.Cancel);
                dialog.Answer = button => args.SetResult(button == args.Accept ? dialog._input : null);
                show(dialog);
            });
        }

        /// <summary>Numbers: the input first (prompts), then the buttons; tapping a button closes the dialog.</summary>
        internal void Render(ScreenSnapshot snapshot, StringBuilder sb, Action<Dialog> closed)
        {
            sb.AppendLine($"=== Dialog: {Title} ===");
            if (!string.IsNullOrEmpty(Message))
                sb.AppendLine(Message);
            if (HasInput)
            {
                var item = new ScreenItem { Number = snapshot.Items.Count + 1, Text = $"Entry: \"{_input}\"", Type = value => _input = value };
                snapshot.Items.Add(item);
                sb.AppendLine($"[{item.Number}] {item.Text}");
            }
            foreach (var button in Buttons.Where(b => b != null))
            {
                var item = new ScreenItem { Number = snapshot.Items.Count + 1, Text = $"({button})" };
                item.Tap = () =>
                {
                    closed(this);
                    Answer(button);
                };
                snapshot.Items.Add(item);
                sb.AppendLine($"[{item.Number}] {item.Text}");
            }
        }
    }
}
