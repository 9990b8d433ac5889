using System;
using System.Threading.Tasks;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    public interface IECMMonitor
    {
        /// <summary>
        /// Speed and the odometers are double here, while IEngineControlModuleReading uses float
        /// and decimal. Convert values when moving them between the two.
        /// </summary>
        double Speed { get; }

        /// <summary>
        /// The engine's current odometer value.
        /// This is the engine's true integer odometer value and can only go up (unless a new engine is installed).
        /// </summary>
        double Odometer { get; }

        /// <summary>
        /// The most accurate odometer value available.
        /// This value is calculated in the ECM and represents a better odometer reading than engine.odometer
        /// because it has more decimal places to make trips more accurate.
        /// </summary>
        double DerivedOdometer { get; }

        /// <summary>
        /// The odometer value of the device which may not necessarily be derived directly from
        /// the ECM.
        /// This means the value may be supplied as GPS odometer or may be supplied as ECM derived MPH.
        /// </summary>
        double TripOdometer { get; }

        /// <summary>
        /// The total odometer value of the vehicle.
        /// This obviously never decreases, even during core hardware exchanges.
        /// </summary>
        double TotalOdometer { get; }

        /// <summary>
        /// Returns the total engine hours for the vehicle.
        /// This obviously never decreases, even during core hardware exchanges.
        /// </summary>
        double TotalHours { get; }

        /// <summary>
        /// Returns the total hours for the current vehicle as derived from the ECM for the current trip
        /// </summary>
        double TripHours { get; }

        /// <summary>
        /// Returns the recorded vehicle VIN
        /// </summary>
        string VIN { get; }

        /// <summary>
        /// Returns the recorded device IMEI
        /// </summary>
        string IMEI { get; }


        /// <summary>
        /// Force the current vehicle ignition state but specify business logic debounce so
        /// that a new state change will not be raised/recorded for a brief interval so the
        /// log doesn't get littered with false ignition off states
        /// </summary>
        void SetIgnitionStateWithDebounce(bool ignitionOn, DateTimeOffset timestamp, TimeSpan debounce);

        /// <summary>
        /// Sets the value that VIN returns, separately from the lookup done by GetVehicleByImei.
        /// </summary>
        void SetVIN(string vin);

        /// <summary>
        /// Performs a service call to look up Core details by IMEI and assign all
        /// corresponding Engine/Ecm data into this monitor
        /// </summary>
        Task GetVehicleByImei(string imei);

        /// <summary>
        /// Sets ignition with no debounce, so every call may raise or record a state change. Use
        /// SetIgnitionStateWithDebounce where brief false offs are expected.
        /// </summary>
        void SetIgnitionState(bool ignitionOn, DateTimeOffset timestamp);
    }
}
