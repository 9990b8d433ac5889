/*
 * Defines AutoMapper rules that copy a vehicle or a generic asset model into a
 * ConnectedMotorCarrierVehicleWithBt. Both maps ignore the Bluetooth device, its monitor and the
 * connection flag, so mapping never fills these members and other code must set them.
 */
using AutoMapper;
using DALSAFEN.Mobile.Modules.HoursOfService.BLE.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.BLE
{
	public class MappingProfile : Profile
	{
		public MappingProfile()
		{
			// Every other member is matched by name against the vehicle interface.
			CreateMap<IMotorCarrierVehicle, ConnectedMotorCarrierVehicleWithBt>()
				.ForMember(BtInstance => BtInstance.BluetoothDevice, options => options.Ignore())
				.ForMember(BtInstance => BtInstance.Monitor, options => options.Ignore())
				.ForMember(BtInstance => BtInstance.IsConnected, options => options.Ignore());

			// Each asset field is type-tested on its own: a plain IAsset gives BranchName null,
			// IsTrailer false and MotorCarrierId 0, and VIN is set only when the source is an
			// IMotorCarrierVehicle.
			CreateMap<IAsset, ConnectedMotorCarrierVehicleWithBt>()
				.ForMember(BtInstance => BtInstance.BluetoothDevice, options => options.Ignore())
				.ForMember(BtInstance => BtInstance.Monitor, options => options.Ignore())
				.ForMember(BtInstance => BtInstance.IsConnected, options => options.Ignore())
				.ForMember(BtInstance => BtInstance.BranchName, options => options.MapFrom(source => source is IMotorCarrierAsset ? ((IMotorCarrierAsset)source).BranchName : null))
				.ForMember(BtInstance => BtInstance.IsTrailer, options => options.MapFrom(source => source is IMotorCarrierAsset ? ((IMotorCarrierAsset)source).IsTrailer : false))
				.ForMember(BtInstance => BtInstance.MotorCarrierId, options => options.MapFrom(source => source is IMotorCarrierAsset ? ((IMotorCarrierAsset)source).MotorCarrierId : 0))
				.ForMember(BtInstance => BtInstance.VIN, options => options.MapFrom(source => source is IMotorCarrierVehicle ? ((IMotorCarrierVehicle)source).VIN : null));
		}
	}
}
