/*
 * Describes a feature module: its display name, scope name, image, submenu entries, default state
 * type, ordering value and lifecycle hooks. DependencyContainer appends every concrete IModule it
 * finds and calls Init on each, passing itself.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Navigation;
using Xamarin.Forms;

namespace DALSAFEN.Shared.Mobile.Framework.Models
{
    public interface IModule
    {
        string DisplayName { get; }
        string ScopeName { get; }
        ImageSource Image { get; }
        Task OnEntering();
        Task OnExiting();
        Task Init(IDependencyContainer container);
        IEnumerable<MenuItem> GetSubMenuItems();
        System.Type DefaultState { get; }
        Task RequestRequiredPermissions();
        double Sequence { get; }

        string UnauthorizedMessage { get; }
        string MarketingUrl { get; }
    }
}
