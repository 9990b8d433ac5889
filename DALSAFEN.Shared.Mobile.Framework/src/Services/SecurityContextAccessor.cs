/*
 * Holds the signed-in session: the user, mobile group, JWT and its expiry, and persists them
 * through PersistentContextBase via GetState and SetState. The backing fields are static, so every
 * instance shares one session. StartSession from a JWT reads claims into a LoginUser along with
 * the token's expiry. Logout and MarkSessionEnded clear the active flag under a shared lock but
 * raise different events. GetAuthorizedModules matches the user's scopes against the injected
 * module list. RefreshToken runs whatever callback SetRefreshTokenDelegate registered.
 */
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.MobileGroups;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Models;
using DALSAFEN.Shared.Mobile.Framework.Security;

namespace DALSAFEN.Shared.Mobile.Framework.Services
{
    public class SecurityContextAccessor : PersistentContextBase<SecurityContext>, ISecurityContextAccessor
    {
        private readonly IServiceUriProvider _serviceUriProvider;

        /// <summary>
        /// Unlike the session fields this one is per instance, so each instance needs its own
        /// delegate.
        /// </summary>
        private Func<Task> _getRefreshTokenAction;

        /// <summary>
        /// Raised by StartSession, and by Logout only when a session was active.
        /// </summary>
        public event EventHandler ActiveSessionChanged;

        /// <summary>
        /// Raised only by MarkSessionEnded, and never while IsSwitchingUsers is true.
        /// </summary>
        public event EventHandler SessionEnded;
        
        /// <summary>
        /// Static, so Logout, MarkSessionEnded and IsActiveSession coordinate across all instances.
        /// </summary>
        private static object _sessionLock = new object();

        private static IUser _user;
        public IUser User
        {
            get => _user;
            // The property setters go through the base SetValue, while StartSession and SetState
            // write the static fields directly.
            set => SetValue(ref _user, value);
        }

        private static IMobileGroup _mobileGroup;
        public IMobileGroup MobileGroup
        {
            get => _mobileGroup;
            set => SetValue(ref _mobileGroup, value);
        }

        private IEnumerable<IModule> _modules;

        private static string _token;
        public string Token
        {
            get => _token;
            set => SetValue(ref _token, value);
        }

        private static DateTimeOffset _tokenExpiration;
        public DateTimeOffset TokenExpiration
        {
            get => _tokenExpiration;
            set => SetValue(ref _tokenExpiration, value);
        }

        /// <summary>
        /// Neither flag is part of GetState or SetState, so a restored state leaves the session
        /// inactive until StartSession runs.
        /// </summary>
        private static bool _sessionIsActive;
        private static bool _isSwitchingUsers;
        public bool IsSwitchingUsers
        {
            get => _isSwitchingUsers;
            set => SetValue(ref _isSwitchingUsers, value);
        }

        public SecurityContextAccessor(IApplicationPropertiesManager<SecurityContext> applicationPropertiesManager, 
                                       IEnumerable<IModule> moduleList, IServiceUriProvider serviceUriProvider) : 
            base(applicationPropertiesManager)
        {
            _modules = moduleList;
            _serviceUriProvider = serviceUriProvider;
        }

        public IUser StartSession(string jwt)
        {
            // ReadToken only parses the JWT. ValidTo is in UTC, hence the zero offset.
            var jsonToken = new JwtSecurityTokenHandler().ReadToken(jwt) as JwtSecurityToken;

            var user = GetUserFromToken(jwt);

            StartSession(user, new DateTimeOffset(jsonToken.ValidTo, TimeSpan.Zero));

            return user;
        }

        public IUser GetUserFromToken(string jwt)
        {
            var jsonToken = new JwtSecurityTokenHandler().ReadToken(jwt) as JwtSecurityToken;
            // Each claim is looked up by type under a fixed namespace; a missing claim gives null.
            var operatorId = jsonToken.Claims.FirstOrDefault(claim => claim.Type.Equals("https://is.melnotor.com/opid"))?.Value;
            var name = jsonToken.Claims.FirstOrDefault(claim => claim.Type.Equals("https://is.melnotor.com/dspnm"))?.Value;
            var image = jsonToken.Claims.FirstOrDefault(claim => claim.Type.Equals("https://is.melnotor.com/diurl"))?.Value;
            var mobileGroupScopes = jsonToken.Claims.FirstOrDefault(claim => claim.Type.Equals("https://is.melnotor.com/mgscopes"))?.Value;
            var modScopes = jsonToken.Claims.FirstOrDefault(claim => claim.Type.Equals("scope"))?.Value;

            // Convert.ToInt32(null) gives 0 when the operator id claim is absent. The scope claims
            // are split on spaces, so "a b" becomes ["a","b"].
            var user = new LoginUser
            {
                Id = Convert.ToInt32(operatorId),
                Name = name,
                ImageUrl = string.IsNullOrWhiteSpace(image) ? null : _serviceUriProvider.ImageServer + image,
                MobileGroupScopes = mobileGroupScopes?.Split(' '),
                UserScopes = modScopes?.Split(' '),
                Token = jwt
            };
            return user;
        }

        /// <summary>
        /// When the user's token is null, the previous expiry is kept. Otherwise the expiry is
        /// either the given value or the one read from the token.
        /// </summary>
        public void StartSession(IUser user, DateTimeOffset? tokenExpiration = null)
        {
            _user = user;
            _token = user.Token;
            _sessionIsActive = true;
            if (_token != null )
            {
                if (tokenExpiration != null)
                {
                    _tokenExpiration = tokenExpiration.Value;
                }
                else
                {
                    var jsonToken = new JwtSecurityTokenHandler().ReadToken(user.Token) as JwtSecurityToken;
                    _tokenExpiration = new DateTimeOffset(jsonToken.ValidTo, TimeSpan.Zero);
                }
            }
            // The fields were set directly, so a single "Session" change notification is raised
            // instead of one per property.
            OnPropertyChanged("Session");
            ActiveSessionChanged?.Invoke(this, null);
        }

        public bool IsValidSession()
        {
            // DateTimeOffset comparison uses the UTC instant, so the local offset of Now does not
            // matter.
            return User != null &&
                    !string.IsNullOrEmpty(Token) &&
                    TokenExpiration > DateTimeOffset.Now;
        }

        public void Logout()
        {
            lock (_sessionLock)
            {
                // Repeated calls do nothing once the session is inactive. Handlers run while the
                // lock is held, and the lock is reentrant on the same thread.
                if (_sessionIsActive)
                {
                    _sessionIsActive = false;
                    ActiveSessionChanged?.Invoke(this, null);
                }
            }
        }

        public void MarkSessionEnded()
        {
            lock (_sessionLock)
            {
                if (!_sessionIsActive) return;
                
                // While users are being switched, the session stays active and no SessionEnded is
                // raised.
                if (_isSwitchingUsers)
                    return;

                _sessionIsActive = false;
                SessionEnded?.Invoke(this, null);
            }
        }

        public bool IsActiveSession()
        {
            lock (_sessionLock)
            {
                return _sessionIsActive;
            }
        }

        public IEnumerable<IModule> GetAuthorizedModules()
        {
            // Group scopes and user scopes are combined; a missing user or scope list counts as
            // empty.
            return GetAuthorizedModules((User?.MobileGroupScopes ?? Enumerable.Empty<string>())
                                        .Concat(User?.UserScopes ?? Enumerable.Empty<string>()));
        }
        
        protected override void SetState(SecurityContext state)
        {
            // A null state leaves the current session fields unchanged.
            if (state != null)
            {
                _user = state.User;
                _mobileGroup = state.MobileGroup;
                _token = state.Token;
                _tokenExpiration = state.TokenExpiration;
            }
        }

        protected override SecurityContext GetState()
        {
            return new SecurityContext()
            {
                User = User,
                MobileGroup = MobileGroup,
                Token = Token,
                TokenExpiration = TokenExpiration
            };
        }
        
        protected List<IModule> GetAuthorizedModules(IEnumerable<string> moduleClaims)
        {
            var authorizedModules = new List<IModule>();
            // With no claims or no modules, an empty list is returned.
            if (moduleClaims?.Count() > 0)
            {
                if (_modules?.Count() > 0)
                {
                    authorizedModules.AddRange(
                        _modules.Where(m => moduleClaims.Contains(m.ScopeName)));
                }
            }

            // For example, claims ["a","c"] against modules a (Sequence 2), b (1) and c (1) give
            // [c, a].
            return authorizedModules.OrderBy(m => m.Sequence).ToList();
        }

        public Task RefreshToken()
        {
            // With no delegate registered, an already completed task is returned.
            return _getRefreshTokenAction?.Invoke() ?? Task.CompletedTask;
        }

        public void SetRefreshTokenDelegate(Func<Task> getRefreshTokenAction = null)
        {
            // Calling this with no argument clears the delegate.
            _getRefreshTokenAction = getRefreshTokenAction;
        }
    }
}
