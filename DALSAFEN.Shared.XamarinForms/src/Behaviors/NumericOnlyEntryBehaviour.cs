using System.Linq;
using Xamarin.Forms;

namespace DALSAFEN.Shared.XamarinForms.Behaviors
{
    /// <summary>
    /// Keeps an entry's text numeric: digits with at most one decimal point. Any other edit is undone.
    /// </summary>
    public class NumericOnlyEntryBehaviour : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry entry)
        {
            base.OnAttachedTo(entry);
            entry.TextChanged += OnEntryTextChanged;
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        private static void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            var text = e.NewTextValue;
            if (string.IsNullOrEmpty(text))
                return;

            if (!text.All(c => char.IsDigit(c) || c == '.') || text.Count(c => c == '.') > 1)
                ((Entry)sender).Text = e.OldTextValue;
        }
    }
}
