/*
 * Hosts a set of tabs, as TabContentView instances, inside one page's view model. Each tab is
 * built from a view model type through the two factories. Selection lives both in each tab's
 * IsSelected and in CurrentView. The page's own appearing and disappearing are forwarded only to
 * the selected tab's view model.
 */
using System.Linq;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using DALSAFEN.Shared.Mobile.Framework.Common.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Models;
using DALSAFEN.Shared.Mobile.Framework.StateMachines;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DALSAFEN.Shared.Mobile.Framework.ViewModels
{
    public abstract class DalsafenTabbedPageModel : BaseViewModel
    {
        private readonly IViewFactory _viewFactory;
        private readonly IViewModelFactory _viewModelFactory;

        public ICommand TabTappedCommand { get; set; }

        public TabContentView CurrentView
        {
            get { return GetValue<TabContentView>(); }
            set { SetValue(value); }
        }

        public ObservableCollection<TabContentView> Tabs { get; } = new ObservableCollection<TabContentView>();

        public DalsafenTabbedPageModel(IViewFactory viewFactory, IViewModelFactory viewModelFactory)
        {
            _viewFactory = viewFactory;
            _viewModelFactory = viewModelFactory;

            TabTappedCommand = new Command<TabContentView>(TabTapped);
        }

        protected void AddTab<T>()
             where T : class, IViewModel
        {
            // The view factory also binds the view model to the tab view and sets its Navigator.
            var viewModel = _viewModelFactory.GetViewModel<T>();
            var view = _viewFactory.GetViewForViewModel<TabContentView>(viewModel);

            Tabs.Add(view);
        }

        protected void RemoveTab<T>()
            where T : class, IViewModel
        {
            // Matches on the tab's binding context type and removes only the first match. If
            // nothing matches, nothing happens.
            var tab = Tabs.FirstOrDefault(x => x?.BindingContext is T);
            if (tab != null)
            {
                Tabs.Remove(tab);
            }
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // A selection from an earlier appearance is kept. Otherwise the first tab is selected,
            // and Tabs.First throws InvalidOperationException if no tab has been added before the
            // page appears.
            var currentView = Tabs.FirstOrDefault(x => x.IsSelected);
            if (currentView == null)
            {
                currentView = Tabs.First();
                currentView.IsSelected = true;
            }

            CurrentView = currentView;
            (CurrentView?.BindingContext as IViewModel)?.OnAppearing();
        }

        public override void OnDisappearing()
        {
            (CurrentView?.BindingContext as IViewModel)?.OnDisappearing();

            base.OnDisappearing();
        }

        protected virtual void TabTapped(TabContentView view)
        {
            (CurrentView?.BindingContext as IViewModel)?.OnDisappearing();

            Tabs.ForEach(t => t.IsSelected = false);
            view.IsSelected = true;
            CurrentView = view;

            (CurrentView?.BindingContext as IViewModel)?.OnAppearing();
        }
    }
}
