/*
 * Declares async partner operations keyed by user and partner ids. They read, add and delete a
 * partner's invite code, connect two users by code and send the invite link, and change genders,
 * the picture default, the nickname and the partner list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ZenroTix.Models;

namespace ZenroTix.Services
{
    /// <summary>
    /// The user's partner records and the invite codes that connect two users.
    /// </summary>
    public interface IPartnerService
    {
        Task<string> GetSelectedPartnerInviteCode(string partnerId);
        Task<string> AddPartnerInviteCode(string partnerId, string userId);
        Task DeletePartnerInviteCode(string partnerId);
        Task<bool> ConnectPartners(string inviteCode, FirebaseUser currentUser, Partner selectedPartner, List<Partner> currentUserPartnerList);
        Task SendInviteLink(string inviteCode);
        Task UpdateSelectedPartnerGender(string userId, string gender, Partner selectedPartner);
        Task UpdateCurrentUserGender(string userId, string gender);
        Task SetSelfUploadedPictureDefault(string userId, string partnerId, bool isDefault);
        Task EditPartnerNicknameAsync(Partner selectedPartner, string userId, string nickname);
        /// <summary>
        /// Takes the caller's partner count alongside the partner being deleted.
        /// </summary>
        Task DeletePartner(string userId, int partnerCount, Partner selectedPartner);
        Task AddTemporaryPartnerToCurrentUserAsync(string userId);
    }
}
