/*
 * Checks answer matching in QuestionnaireService. The user's answer goes through the service,
 * while the partner's answers are written straight to the server. After the partner's latest
 * answers are pulled in, a match is expected only for answers that name each other's question and
 * both have an intensity above one. The match's DoneIt and IncludeInGame flags are then set and
 * must appear on the server document and the local row. The match must also be offered for the
 * random game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.CloudFirestore;
using Xunit;
using ZenroTix.Models;
using ZenroTix.Services;

namespace ZenroTix.Tests.Services
{
    public class QuestionnaireServiceTests
    {
        /// <summary>
        /// QuestionId and RelatedQuestionId link two answers to each other, and the question text
        /// contains X, which the match output replaces as asserted below.
        /// </summary>
        static Answer NewAnswer(string userId, string partnerId, string questionId, string relatedQuestionId, int intensity) => new Answer
        {
            QuestionText = "Would you give X a massage?",
            CategoryId = "test-category",
            Command = "Give X a massage",
            WinkText = "I want to give you a massage",
            QuestionId = questionId,
            RelatedQuestionId = relatedQuestionId,
            Action = new List<string> { "give" },
            Type = new List<string> { "touch" },
            LocalAction = "give",
            LocalType = "touch",
            Order = 1,
            Intensity = intensity,
            UserId = userId,
            SelectedPartnerId = partnerId,
            ServerDateAnswered = new Timestamp(DateTime.Now),
            DateAnswered = DateTime.Now
        };

        [Fact]
        public async Task AnswersOfBothPartnersAboveIntensityOne_MakeAMatch_AndItsFlagsReachServerAndLocalRows()
        {
            var couple = await TestDevice.NewCoupleAsync();
            var questionnaireService = new QuestionnaireService(new SqliteDatabase<Answer>());
            await questionnaireService.SaveAnswerAsync(NewAnswer(couple.UserId, couple.Partner.ID, "q1", "q2", 3));
            await TestDevice.Firestore.GetCollection(Answer.CollectionPath).CreateDocument().SetDataAsync(NewAnswer(couple.PartnerUserId, couple.PartnersRecordOfUser.ID, "q2", "q1", 2));
            // This q3/q4 answer has intensity 1 and names no question the user answered, so it
            // must not form a match.
            await TestDevice.Firestore.GetCollection(Answer.CollectionPath).CreateDocument().SetDataAsync(NewAnswer(couple.PartnerUserId, couple.PartnersRecordOfUser.ID, "q3", "q4", 1));

            await questionnaireService.UpdateSelectedPartnersLatestAnswersAsync(couple.Partner);
            // Single proves that only the q1/q2 pair, with intensities 3 and 2, matched.
            var match = Assert.Single(await questionnaireService.GetMatchesByCategoryId("Alex", couple.Partner, "test-category"));
            // The user's question text comes back with X replaced by the nickname held on the
            // partner record.
            Assert.Equal("Would you give Sam a massage?", match.CurrentUserQuestionText);

            await questionnaireService.SetDoneItValue(match.DocumentId, true);
            await questionnaireService.SetIncludeInGameOption(match.DocumentId, true);

            var server = (await TestDevice.Firestore.GetCollection(Answer.CollectionPath).GetDocument(match.DocumentId).GetDocumentAsync()).ToObject<Answer>();
            Assert.True(server.DoneIt && server.IncludeInGame);
            // The same flags must also be on the local row for this category and partner, not only
            // on the server document.
            var local = (await questionnaireService.GetLocalAnswersByCategoryAsync("test-category", couple.Partner.ID)).Single();
            Assert.True(local.DoneIt && local.IncludeInGame);
            Assert.Single(await questionnaireService.GetMatchesByCategoryIdForRandomGame("Alex", couple.Partner, "test-category"));
        }
    }
}
