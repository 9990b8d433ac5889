/*
 * Describes the Settings entry as an IModule: its display name, font icon, default state type and
 * sequence value. It also holds the ids of three mobile groups. It has no sub-menu items, and each
 * lifecycle and permission hook finishes at once with no work.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using DALSAFEN.Mobile.InTheField.App.States;
using DALSAFEN.Mobile.Modules.Inspect;
using DALSAFEN.Mobile.Modules.Locate;
using DALSAFEN.Mobile.Modules.Safety;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Models;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.InTheField.App
{
    public class SettingsModule : IModule
    {
        /// <summary>
        /// These three group ids are gathered in DALSAFEN_MOBILE_GROUPS below.
        /// </summary>
        internal const int MOBILE_GROUP_DALSAFEN_CORP_ID = 1;
        internal const int MOBILE_GROUP_DALSAFEN_TEST_ID = 137;
        internal const int MOBILE_GROUP_DALSAFEN_AUTOMATION_ID = 5407;

        /// <summary>
        /// Holds the three ids above.
        /// </summary>
        internal static readonly int[] DALSAFEN_MOBILE_GROUPS = new int[]
        {
            MOBILE_GROUP_DALSAFEN_CORP_ID,
            MOBILE_GROUP_DALSAFEN_TEST_ID,
            MOBILE_GROUP_DALSAFEN_AUTOMATION_ID
        };

        public string DisplayName => Strings.Settings;

        /// <summary>
        /// ScopeName, UnauthorizedMessage and MarketingUrl all return null instead of a value.
        /// </summary>
        public string ScopeName => null;

        /// <summary>
        /// Each read of Image builds a new FontImageSource, drawing one glyph from the "FA-Solid"
        /// font in black at size 20.
        /// </summary>
        public ImageSource Image
            => new FontImageSource
            {
                Glyph = "\uF013",
                FontFamily = "FA-Solid",
                Color = Color.Black,
                Size = 20
            };

        /// <summary>
        /// Returns the state's type rather than an instance.
        /// </summary>
        public System.Type DefaultState => typeof(AppConfigSettingsState);
        /// <summary>
        /// A fixed sequence value of 999999.
        /// </summary>
        public double Sequence => 999999;
        public string UnauthorizedMessage => null;
        public string MarketingUrl => null;

        /// <summary>
        /// Returns an empty sequence rather than null, so callers can enumerate it without a null
        /// check.
        /// </summary>
        public IEnumerable<MenuItem> GetSubMenuItems()
        {
            return Enumerable.Empty<MenuItem>();
        }

        /// <summary>
        /// Init registers nothing in the container and returns an already completed task.
        /// </summary>
        public Task Init(IDependencyContainer container)
        {
            return Task.CompletedTask;
        }

        public Task OnEntering()
        {
            return Task.CompletedTask;
        }

        public Task OnExiting()
        {
            return Task.CompletedTask;
        }

        public Task RequestRequiredPermissions()
        {
            return Task.CompletedTask;
        }
    }
}
