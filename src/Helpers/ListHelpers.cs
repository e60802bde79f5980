using System.Collections.Generic;
using System.Linq;
using ZenroTix.Models;

namespace ZenroTix
{
    public static class ListHelpers
    {
        /// <summary>
        /// The index of the challenge with this id, or -1.
        /// </summary>
        public static int FindIndexById(ObservableRangeCollection<PartnerChallenge> list, string id)
        {
            return list.ToList().FindIndex(x => x.Id == id);
        }

        /// <summary>
        /// The index of the reward with this id, or -1.
        /// </summary>
        public static int FindIndexById(ObservableRangeCollection<ChallengeReward> list, string id)
        {
            return list.ToList().FindIndex(x => x.Id == id);
        }

        /// <summary>
        /// Puts the partner's nickname in place of the placeholder in each question.
        /// </summary>
        public static List<Answer> InsertPartnerName(List<Answer> answers, string nickname)
        {
            foreach (var answer in answers)
            {
                answer.QuestionText = StringHelpers.ReplacePlaceholderWithPartnerName(answer.QuestionText, nickname);
            }
            return answers;
        }

        /// <summary>
        /// Drops the [link] marker that questions carry for their definition word.
        /// </summary>
        public static IEnumerable<Answer> RemoveLinkText(List<Answer> answers)
        {
            foreach (var answer in answers)
            {
                answer.QuestionText = answer.QuestionText?.Replace("[link]", string.Empty);
            }
            return answers;
        }
    }
}
