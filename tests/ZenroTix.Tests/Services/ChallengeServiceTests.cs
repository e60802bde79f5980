/*
 * Tests challenge and reward bookkeeping in ChallengeService over a freshly connected couple,
 * where each side holds a Partner record of the other. Record reads one such record, so counters
 * can be checked per side: sent and received totals, the receiver's earned points, and the
 * sender's view of the partner's points. Points move only after both sides complete a challenge.
 * Redeeming a reward debits the points on both records.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Plugin.CloudFirestore;
using Xunit;
using ZenroTix.Models;
using ZenroTix.Services;

namespace ZenroTix.Tests.Services
{
    public class ChallengeServiceTests
    {
        /// <summary>
        /// Each challenge is created by the user for the partner, dated today, due tomorrow and
        /// worth the given points.
        /// </summary>
        static PartnerChallenge NewChallenge(Couple couple, int points) => new PartnerChallenge
        {
            CreatedUserId = couple.UserId,
            ForPartnerUserId = couple.PartnerUserId,
            Text = "Cook dinner",
            PointValue = points,
            DateAdded = new Timestamp(DateTime.Today),
            DueDate = new Timestamp(DateTime.Today.AddDays(1))
        };

        static async Task<Partner> Record(string userId, string partnerId)
        {
            // Reads the Partner record that userId holds under the given record id.
            return (await TestDevice.PartnerRecord(userId, partnerId).GetDocumentAsync()).ToObject<Partner>();
        }

        [Fact]
        public async Task SaveSentChallenge_IsListedForSenderAndReceiverAndPushedToThePartner()
        {
            var couple = await TestDevice.NewCoupleAsync();
            var challengeService = new ChallengeService(new SqliteDatabase<Answer>());

            var id = await challengeService.SaveSentChallenge(NewChallenge(couple, 10), couple.UserId, couple.Partner);

            Assert.Equal(id, (await challengeService.GetSentChallenges(couple.UserId, couple.PartnerUserId)).Single().Id);
            // A separate ChallengeService instance must also list the same challenge as received.
            Assert.Equal(id, (await new ChallengeService(new SqliteDatabase<Answer>()).GetReceivedChallenges(couple.UserId, couple.PartnerUserId)).Single().Id);
            Assert.Equal(1, (await Record(couple.UserId, couple.Partner.ID)).SentChallengeTotal);
            // The receiver's counter lives on the partner's own record of the user, reached
            // through PartnersRecordOfUser.ID.
            Assert.Equal(1, (await Record(couple.PartnerUserId, couple.PartnersRecordOfUser.ID)).ReceivedChallengeTotal);
            Assert.Contains(TestDevice.PushServer.Received.Select(JObject.Parse), m => (string)m["to"] == $"/topics/{couple.PartnerUserId}" && (string)m["notification"]["body"] == "Cook dinner");
        }

        [Fact]
        public async Task CompleteChallenge_OnBothSidesAwardsThePointsOnce_AndRedeemRewardDebitsThem()
        {
            var couple = await TestDevice.NewCoupleAsync();
            var challengeService = new ChallengeService(new SqliteDatabase<Answer>());
            await challengeService.SaveSentChallenge(NewChallenge(couple, 10), couple.UserId, couple.Partner);

            var received = (await challengeService.GetReceivedChallenges(couple.UserId, couple.PartnerUserId)).Single();
            await challengeService.CompleteChallenge(couple.PartnerUserId, couple.PartnersRecordOfUser, received);
            // After only the receiver completes the challenge, the receiver still has 0 points.
            Assert.Equal(0, (await Record(couple.PartnerUserId, couple.PartnersRecordOfUser.ID)).CurrentUserChallengePoints);
            var sent = (await challengeService.GetSentChallenges(couple.UserId, couple.PartnerUserId)).Single();
            // Completing it from the sender's side as well releases the points. The receiver gets
            // 10, the received total drops back to 0 and the sent list empties.
            await challengeService.CompleteChallenge(couple.UserId, couple.Partner, sent);

            var receiversRecord = await Record(couple.PartnerUserId, couple.PartnersRecordOfUser.ID);
            Assert.Equal(10, receiversRecord.CurrentUserChallengePoints);
            Assert.Equal(0, receiversRecord.ReceivedChallengeTotal);
            Assert.Equal(10, (await Record(couple.UserId, couple.Partner.ID)).PartnerChallengePoints);
            Assert.Empty(await challengeService.GetSentChallenges(couple.UserId, couple.PartnerUserId));

            var reward = new ChallengeReward { Text = "Breakfast in bed", PointCost = 5, CreatedUserId = couple.UserId, ForPartnerUserId = couple.PartnerUserId, DateAdded = new Timestamp(DateTime.Today) };
            var rewardId = await challengeService.SaveSentReward(reward);
            // Redeeming the 5-point reward on the receiver's side leaves 10 − 5 = 5 points, and
            // the sender's PartnerChallengePoints mirrors the same 5.
            await challengeService.RedeemReward(rewardId, reward.Text, reward.PointCost, couple.PartnersRecordOfUser, couple.PartnerUserId);

            Assert.Equal(5, (await Record(couple.PartnerUserId, couple.PartnersRecordOfUser.ID)).CurrentUserChallengePoints);
            Assert.Equal(5, (await Record(couple.UserId, couple.Partner.ID)).PartnerChallengePoints);
            Assert.True((await challengeService.GetSentRewards(couple.UserId, couple.PartnerUserId)).Single().IsRedeemed);
        }
    }
}
