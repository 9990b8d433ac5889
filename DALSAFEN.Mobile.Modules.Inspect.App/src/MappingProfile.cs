/*
 * Registers AutoMapper maps from the inspection, component and checkpoint interfaces to their
 * bindable app models, with AutoMapper matching members by name.
 */
using AutoMapper;
using DALSAFEN.Mobile.Modules.Inspect.App.Models;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;

namespace DALSAFEN.Mobile.Modules.Inspect.App
{
    public class MappingProfile : Profile
    {
        public MappingProfile() 
        {
            CreateMap<IInspection, BindableInspection>();
            CreateMap<IInspectionComponent, BindableComponent>();
            CreateMap<IInspectionCheckpoint, BindableCheckPoint>();
            // Checkpoints that carry dependencies get a separate map.
            CreateMap<IInspectionCheckpointWithDependencies, BindableCheckPointWithDependencies>();
        }
    }
}
