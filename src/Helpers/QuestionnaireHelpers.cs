using ZenroTix.Models;

namespace ZenroTix.Helpers
{
    public static class QuestionnaireHelpers
    {
        /// <summary>
        /// The number of questions of the category for this pair of genders: a man and a woman in
        /// either order, two men or two women; 0 for any other pair.
        /// </summary>
        public static int GetCategoryQuestionCount(Category category, string userGender, string partnerGender)
        {
            if ((userGender == "male" && partnerGender == "female") || (userGender == "female" && partnerGender == "male"))
                return category.NumOfQuestionsMF;
            if (userGender == "male" && partnerGender == "male")
                return category.NumOfQuestionsMM;
            if (userGender == "female" && partnerGender == "female")
                return category.NumOfQuestionsFF;
            return 0;
        }
    }
}
