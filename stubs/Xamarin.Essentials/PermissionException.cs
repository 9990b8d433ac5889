// Stand-in for Xamarin.Essentials.PermissionException (a permission the app needs was not granted).
using System;

namespace Xamarin.Essentials
{
    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message) { }
    }
}
