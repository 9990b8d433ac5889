using System;
using DALSAFEN.StubDevice;
using DALSAFEN.Tests.Support;

namespace DALSAFEN.Tests.Start
{
    /// <summary>The process's phone (Support/AppPhone) for the start tests, and the first screen the app settled on.</summary>
    public sealed class PhoneFixture
    {
        public Phone Phone { get; private set; }

        /// <summary>The first screen the app settled on after its start.</summary>
        public string FirstScreen { get; private set; }

        public void StartOnce(int apiInstance)
        {
            if (Phone != null)
                return;
            Phone = AppPhone.Start(apiInstance);
            FirstScreen = AppPhone.FirstScreen;
        }
    }
}
