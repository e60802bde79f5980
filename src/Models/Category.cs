/*
 * Category shown to the user, a plain object with no store mapping attributes. Only CardCount,
 * UserCanViewCategory and SideColor go through SetProperty, so only they notify bound views of
 * changes. The other properties change silently, and the three question counts are independent
 * plain values.
 */
using System.Collections.Generic;

namespace ZenroTix.Models
{
    public class Category : BaseModel
    {
        public int Index { get; set; }
        public string ID { get; set; }
        public string Name { get; set; }

        private int _cardCount;
        public int CardCount
        {
            get => _cardCount;
            set => SetProperty(ref _cardCount, value, () => CardCount);
        }

        public int Order { get; set; }
        public string SubHeading { get; set; }
        public List<string> Tags { get; set; }
        public bool IsPremium { get; set; }
        public string FontIconText { get; set; }

        public int NumOfQuestionsMF { get; set; }
        public int NumOfQuestionsMM { get; set; }
        public int NumOfQuestionsFF { get; set; }

        bool _userCanViewCategory;
        public bool UserCanViewCategory
        {
            get => _userCanViewCategory;
            set => SetProperty(ref _userCanViewCategory, value, () => UserCanViewCategory);
        }

        string _sideColor;
        public string SideColor
        {
            get => _sideColor;
            set => SetProperty(ref _sideColor, value, () => SideColor);
        }

        public int TotalMatchCount { get; set; }
        /// <summary>
        /// Starts Tags as an empty list, so callers can add tags without first checking for null.
        /// </summary>
        public Category()
        {
            Tags = new List<string>();
        }
    }
}
