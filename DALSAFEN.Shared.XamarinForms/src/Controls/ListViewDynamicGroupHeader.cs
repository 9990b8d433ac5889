using System;
using Xamarin.Forms;

namespace DALSAFEN.Shared.XamarinForms.Controls
{
    /// <summary>
    /// A list group header whose height follows its content: when the view's size request changes (e.g. a
    /// caption is shown or hidden) the cell asks the list to measure it again.
    /// </summary>
    public class ListViewDynamicGroupHeader : ViewCell
    {
        private View _view;

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName != nameof(View) || _view == View)
                return;

            if (_view != null)
                _view.MeasureInvalidated -= OnViewMeasureInvalidated;
            _view = View;
            if (_view != null)
                _view.MeasureInvalidated += OnViewMeasureInvalidated;
        }

        private void OnViewMeasureInvalidated(object sender, EventArgs e) => ForceUpdateSize();
    }
}
