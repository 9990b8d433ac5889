/*
 * Hands out 16-bit sequence numbers in order. Each call returns the current value and persists its
 * successor under STORAGE_KEY, so the sequence continues after a restart; after 0xFFFF it wraps to
 * 0.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
    class SequenceNumberService : ISequenceNumberService
    {
        private ushort _sequenceNumber;
        private readonly IApplicationPropertiesManager<ushort> _sequenceStorage;

        internal const string STORAGE_KEY = nameof(DALSAFEN) + "." + nameof(Mobile) + "." + nameof(Modules) + "." +
            nameof(HoursOfService) + "." + nameof(Business) + "." + nameof(Services) + "." +
            nameof(SequenceNumberService) + "." + "SequenceNumber";

        internal const ushort MAX_VALUE = 0xFFFF;

        public SequenceNumberService(IApplicationPropertiesManager<ushort> sequenceStorage)
        {
            _sequenceStorage = sequenceStorage;
        }

        public async Task<ushort> GetNextSequenceNumberAsync()
        {
            // A zero in memory triggers a reload from storage; this also happens right after a
            // wrap, when the saved value is itself 0.
            if (_sequenceNumber == 0)
            {
                _sequenceNumber = _sequenceStorage.Load(STORAGE_KEY);
            }
            ushort currentSequenceNumber = _sequenceNumber;

            // For example, when holding 0xFFFF, the call returns 65535 and stores 0; the next call
            // reloads 0, returns 0 and stores 1.
            if (_sequenceNumber == MAX_VALUE)
            {
                _sequenceNumber = 0;
            }
            else
            {
                _sequenceNumber++;
            }

            // The successor is saved rather than the returned value, so a reload resumes at the
            // next number not yet handed out.
            await _sequenceStorage.SaveAsync(STORAGE_KEY, _sequenceNumber);

            return currentSequenceNumber;
        }
    }
}
