/*
 * Declares wink operations scoped to a current user and a partner: listing all or only the latest
 * winks, getting available winks for a category as strings, saving, deleting one or all for the
 * pair, and counting the user's sent winks.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ZenroTix.Models;

namespace ZenroTix.Services
{
    public interface IWinksService
    {
        Task<List<Wink>> GetWinksList(string currentUserId, string partnerUserId);
        Task<List<Wink>> GetLatestWinksList(string currentUserId, string partnerUserId);

        Task<List<string>> GetAvailableWinks(string currentUserId, Partner selectedPartner, string categoryId);
        Task SaveWink(Wink winkToSave);
        Task DeleteWink(string winkId);
        Task DeleteAllWinks(string currentUserId, string selectedPartnerUserId);
        Task<int> GetSentWinksCount(string currentUserId);
    }
}
