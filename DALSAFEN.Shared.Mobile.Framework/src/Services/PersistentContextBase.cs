using System.Runtime.CompilerServices;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Shared.Mobile.Framework.Services
{
    /// <summary>
    /// A context whose state is loaded from the application properties when it is built and saved
    /// again after every property change, under the state type's name.
    /// </summary>
    public abstract class PersistentContextBase<T> : NotifyPropertyChangedBase
    {
        private readonly IApplicationPropertiesManager<T> _applicationPropertiesManager;

        protected string Key => typeof(T).FullName;

        protected PersistentContextBase(IApplicationPropertiesManager<T> applicationPropertiesManager)
        {
            _applicationPropertiesManager = applicationPropertiesManager;
            SetState(_applicationPropertiesManager.Load(Key));
        }

        protected abstract T GetState();

        protected abstract void SetState(T state);

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            _applicationPropertiesManager.SaveAsync(Key, GetState());
        }
    }
}
