/*
 * Mutable holder for a motor carrier asset, carrying an integer Id with its carrier's id and a
 * separate Guid CoreAssetId, plus name, branch, serial number and a trailer flag.
 */
using System;
using Common = DALSAFEN.Mobile.Modules.HoursOfService.Common;
using Framework = DALSAFEN.Shared.Mobile.Framework;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.DomainModels
{
    internal class DomainMotorCarrierAsset: Common.Models.IMotorCarrierAsset
    {
        public int Id { get; set; }
        public int MotorCarrierId { get; set; }
        public string Name { get; set; }
        public bool IsTrailer { get; set; }

        public Guid CoreAssetId { get; set; }

        public string BranchName { get; set; }

        public string SerialNumber { get; set; }
    }
}
