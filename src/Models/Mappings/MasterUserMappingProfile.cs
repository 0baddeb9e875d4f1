/*
 * Registers AutoMapper maps from user input and request types to the business-logic user and
 * external-auth models. All members map by name except ExternalProviderUserId, which is set
 * explicitly.
 */
using AutoMapper;
using Master.Models.InputModels;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.MasterAuth;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.MasterUser;
using EVVIVIO.Master.Contracts.Requests.V2.Users;
using IUserModel = Master.Models.InputModels.IUserModel;

namespace Master.Models.Mappings;
public class MasterUserMappingProfile : Profile
{
	public MasterUserMappingProfile()
	{
		_ = CreateMap<IUserModel, MasterUserModel>();
		_ = CreateMap<CreateUserRequest, MasterUserModel>();
		_ = CreateMap<AddExternalAuthenticationRequest, MasterAuthModel>()
			.ForMember(dest => dest.ExternalProviderUserId, src => src.MapFrom(x => x.ExternalProviderUserId));
		_ = CreateMap<UpdateMasterUserRequest, MasterUserUpdateModel>();
	}
}
