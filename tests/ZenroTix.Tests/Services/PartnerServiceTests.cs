/*
 * Checks partner pairing through the couple helper and PartnerService. After connecting, the
 * couple's two Partner records point at each other's user id and document id, carry each other's
 * nicknames, and the invite code is used up. An unknown code returns false and leaves the record
 * unconnected.
 */
using System.Threading.Tasks;
using Xunit;
using ZenroTix.Models;
using ZenroTix.Services;

namespace ZenroTix.Tests.Services
{
    public class PartnerServiceTests
    {
        [Fact]
        public async Task ConnectPartners_PointsBothRecordsAtEachOtherAndUsesUpTheCode()
        {
            var couple = await TestDevice.NewCoupleAsync();

            Assert.True(couple.Partner.IsConnected);
            Assert.Equal(couple.PartnerUserId, couple.Partner.UserId);
            Assert.Equal(couple.PartnersRecordOfUser.ID, couple.Partner.CurrentUserDocumentId);
            Assert.Equal("Sam", couple.Partner.Nickname);
            Assert.Equal("Alex", couple.Partner.CurrentUserNickname);
            Assert.True(couple.PartnersRecordOfUser.IsConnected);
            Assert.Equal(couple.UserId, couple.PartnersRecordOfUser.UserId);
            Assert.Equal(couple.Partner.ID, couple.PartnersRecordOfUser.CurrentUserDocumentId);
            // A null invite code for the user's partner record shows that connecting consumed the
            // code.
            Assert.Null(await new PartnerService().GetSelectedPartnerInviteCode(couple.Partner.ID));
        }

        [Fact]
        public async Task ConnectPartners_RefusesAnUnknownCode()
        {
            var user = await TestDevice.NewUserAsync();

            // "NOSUCH" is expected to match no invite code; the last argument is passed as null.
            var connected = await new PartnerService().ConnectPartners("NOSUCH", new FirebaseUser { ID = user.UserId }, user.Partner, null);

            Assert.False(connected);
            var record = (await TestDevice.PartnerRecord(user.UserId, user.Partner.ID).GetDocumentAsync()).ToObject<Partner>();
            Assert.False(record.IsConnected);
        }
    }
}
