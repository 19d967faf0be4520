/*
 * Basic user profile: a shown name plus flags for a ban and for developer status.
 */
namespace PRILALIO.SDK.Contracts.Service.Profile.Models
{
    public class UserProfile
    {
        public string DisplayName { get; set; }
        public bool IsBanned { get; set; }
        public bool Developer { get; set; }
    }
}
