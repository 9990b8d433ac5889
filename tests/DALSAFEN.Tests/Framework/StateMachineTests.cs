using System;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.StateMachines;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using DALSAFEN.Tests.Support;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SimpleInjector;
using Xamarin.Forms;
using Xunit;

namespace DALSAFEN.Tests.Framework
{
    public class StateMachineTests
    {
        public class PageA : ContentPage { }
        public class PageB : ContentPage { }
        public class ViewModelA : BaseViewModel, IViewModelFor<PageA> { }
        public class ViewModelB : BaseViewModel, IViewModelFor<PageB> { }
        public class StateA : BaseApplicationState, IStateViewModel<ViewModelA> { }
        public class StateB : BaseApplicationState, IStateViewModel<ViewModelB> { }

        public class TwoStateMachine : BaseStateMachine
        {
            public TwoStateMachine(IDependencyContainer container, IViewModelFactory viewModelFactory, IViewFactory viewFactory)
                : base(container, viewModelFactory, viewFactory) { }

            public override Task TransitionToLogout(object initalData = null, bool forceLogout = false) => Task.CompletedTask;
            public override Task TransitionToRootMenuAsync() => Task.CompletedTask;
        }

        /// <summary>The container as the app's states and view models see it.</summary>
        private class Resolver : IDependencyContainer
        {
            private readonly Container _container = new Container();
            public Resolver() => _container.Options.ResolveUnregisteredConcreteTypes = true;
            public object GetInstance(Type type) => _container.GetInstance(type);
            public TService GetInstance<TService>() where TService : class => _container.GetInstance<TService>();
        }

        private static TwoStateMachine NewStateMachine()
        {
            var resolver = new Resolver();
            var viewModelFactory = new ViewModelFactory(resolver);
            return new TwoStateMachine(resolver, viewModelFactory,
                new ViewFactory(viewModelFactory, PopupNavigation.Instance, new TestPlatformServices()));
        }

        [Fact]
        public async Task MovesToAStateShowingItsPageAndBackToThePreviousOne()
        {
            await HeadlessForms.OnMainThread(async () =>
            {
                var stateMachine = NewStateMachine();
                var navigationPage = new NavigationPage(new ContentPage());
                stateMachine.SetNavigator(new NavigationPageNavigator(navigationPage));

                await stateMachine.TransitionToAsync<StateA>();
                var pageA = navigationPage.CurrentPage;
                await stateMachine.TransitionToAsync<StateB>();

                Assert.IsType<StateB>(stateMachine.CurrentState);
                Assert.IsType<PageB>(navigationPage.CurrentPage);
                Assert.IsType<ViewModelB>(navigationPage.CurrentPage.BindingContext);

                await stateMachine.TransitionToPreviousAsync();

                Assert.IsType<StateA>(stateMachine.CurrentState);
                Assert.Same(pageA, navigationPage.CurrentPage);
                Assert.IsType<PageA>(pageA);
            });
        }

        [Fact]
        public async Task AfterBackClosesAPopup_TheUsersNextBackGoesToTheStateMachine()
        {
            await HeadlessForms.OnMainThread(async () =>
            {
                var stateMachine = NewStateMachine();
                var shell = new Shell { Items = { new ShellContent { Content = new ContentPage() } } };
                var navigator = new ShellNavigator(shell, stateMachine);
                await shell.Navigation.PushAsync(new PageB());
                await PopupNavigation.Instance.PushAsync(new PopupPage());

                await navigator.Back();
                // The user's back: with no state to go back to, the state machine keeps the page.
                await shell.Navigation.PopAsync();

                Assert.IsType<PageB>(shell.Navigation.NavigationStack.Last());
            });
        }
    }
}
