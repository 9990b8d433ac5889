using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
    /// <summary>
    /// One SemaphoreSlim per section name, so one consumer at a time is inside a section. Without
    /// a timeout, entering waits until the section is free.
    /// </summary>
    internal class SemaphoreSlimCriticalSectionManager : ICriticalSectionManager
    {
        private readonly ConcurrentDictionary<string, SemaphoreSlim> _sections = new ConcurrentDictionary<string, SemaphoreSlim>();

        public Task<bool> TryEnterSectionAsync(string sectionName, int? timeout = null)
        {
            return GetSection(sectionName).WaitAsync(timeout ?? Timeout.Infinite);
        }

        public void ExitSection(string sectionName)
        {
            GetSection(sectionName).Release();
        }

        public bool IsBusy(string sectionName)
        {
            return GetSection(sectionName).CurrentCount == 0;
        }

        private SemaphoreSlim GetSection(string sectionName)
        {
            return _sections.GetOrAdd(sectionName, name => new SemaphoreSlim(1, 1));
        }
    }
}
