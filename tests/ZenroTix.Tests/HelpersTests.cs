/*
 * Tests helpers that run without launching the app: the bool-based template selector, the loader
 * of bundled JSON data, the question count for each gender pair, the paging collection and the
 * password scorer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xunit;
using ZenroTix.Enums;
using ZenroTix.Helpers;
using ZenroTix.Models;

namespace ZenroTix.Tests
{
    public class HelpersTests
    {
        [Fact]
        public void BoolMemberTemplateSelector_PicksTheTemplateByTheMembersValue()
        {
            var inbound = new DataTemplate(typeof(Label));
            var outbound = new DataTemplate(typeof(Label));
            // MemberName names the bool property read from each item, here WinkMessage.IsInbound.
            var selector = new BoolMemberTemplateSelector { MemberName = "IsInbound", TrueDataTemplate = inbound, FalseDataTemplate = outbound };

            // Assert.Same checks the exact template instance, so the two templates must be
            // distinct objects even though both wrap Label.
            Assert.Same(inbound, selector.SelectTemplate(new WinkMessage { IsInbound = true }, null));
            Assert.Same(outbound, selector.SelectTemplate(new WinkMessage { IsInbound = false }, null));
        }

        [Fact]
        public void JsonHelper_LoadsTheBundledCategoriesQuestionsAndPacks()
        {
            var categories = JsonHelper.Instance.Populate<List<Category>>("categories");
            Assert.Contains(categories, c => c.IsPremium);
            foreach (var category in categories)
            {
                // A category's questions for the male-female pair are loaded by its ID plus "-mf".
                // For example, an ID x loads "x-mf".
                var questions = JsonHelper.Instance.Populate<List<Question>>($"{category.ID}-mf");
                Assert.Equal(category.NumOfQuestionsMF, questions.Count);
                // Every question's RelatedQuestionId must name a question in the same list, so
                // related questions stay within one category's file.
                Assert.All(questions, q => Assert.Contains(questions, r => r.QuestionId == q.RelatedQuestionId));
            }
            Assert.NotEmpty(JsonHelper.Instance.Populate<PurchasedChallengePackGroup>("flirt").ChallengeList);
        }

        [Fact]
        public void GetCategoryQuestionCount_CountsByTheGenderPair()
        {
            var category = new Category { NumOfQuestionsMF = 1, NumOfQuestionsMM = 2, NumOfQuestionsFF = 3 };

            // The order of the pair does not matter: female-male and male-female both give the MF
            // count.
            Assert.Equal(1, QuestionnaireHelpers.GetCategoryQuestionCount(category, "female", "male"));
            Assert.Equal(1, QuestionnaireHelpers.GetCategoryQuestionCount(category, "male", "female"));
            Assert.Equal(2, QuestionnaireHelpers.GetCategoryQuestionCount(category, "male", "male"));
            Assert.Equal(3, QuestionnaireHelpers.GetCategoryQuestionCount(category, "female", "female"));
            // An empty gender matches no pair and gives 0.
            Assert.Equal(0, QuestionnaireHelpers.GetCategoryQuestionCount(category, "male", ""));
        }

        [Fact]
        public async Task InfiniteScrollCollection_LoadsMoreUntilAPageComesBackEmpty()
        {
            // Three pages are queued, but the second is empty, so the third must never be asked
            // for.
            var pages = new Queue<int[]>(new[] { new[] { 3, 4 }, new int[0], new[] { 5 } });
            var asked = 0;
            // asked counts the calls to OnLoadMore. Task.Yield makes each load finish
            // asynchronously.
            var collection = new InfiniteScrollCollection<int> { OnLoadMore = async () => { asked++; await Task.Yield(); return pages.Dequeue(); } };
            collection.AddRange(new[] { 1, 2 });

            await collection.LoadMoreAsync();
            await collection.LoadMoreAsync();
            await collection.LoadMoreAsync();

            // Trace: the first load adds 3 and 4. The second gets an empty page, after which
            // loading stops, so the third call asks for nothing. That leaves asked at 2 and the
            // page holding 5 still queued.
            Assert.Equal(new[] { 1, 2, 3, 4 }, collection.ToArray());
            Assert.Equal(2, asked);
        }

        [Fact]
        public void PasswordStrength_ScoresLengthDigitsCaseAndSymbols()
        {
            Assert.Equal(PasswordScore.Blank, PasswordStrength.CheckStrength(""));
            // Only order is asserted for the middle cases, since PasswordScore values compare as
            // enum numbers.
            Assert.True(PasswordStrength.CheckStrength("abc") <= PasswordScore.Weak);
            Assert.True(PasswordStrength.CheckStrength("abcdefgh1") > PasswordScore.Weak);
            Assert.Equal(PasswordScore.VeryStrong, PasswordStrength.CheckStrength("Abcdefgh12345!"));
        }
    }
}
