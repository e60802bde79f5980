using Plugin.CloudFirestore.Attributes;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZenroTix.Models
{
    /// <summary>
    /// Groups challenges under a category for an expandable list.
    /// </summary>
    public class MatchChallengeCategoryGroup : BaseModel
    {
        public string Id { get; set; }

        public string CategoryName { get; set; }

        public string BrandIcon { get; set; }

        bool _isDetailVisible;
        public bool IsDetailVisible
        {
            get => _isDetailVisible;
            set
            {
                // Hiding waits 250 ms so the collapse can finish first, while showing happens at
                // once, so a command run on the same tap reads it; the change is raised off the UI
                // thread, and quick toggles can land out of order.
                if (value) _isDetailVisible = value;
                Task.Run(async () =>
                {
                    await Task.Delay(value ? 0 : 250);
                    _isDetailVisible = value;
                    OnPropertyChanged(nameof(IsDetailVisible));
                });
            }
        }

        List<MatchChallenge> _challengeList;
        public List<MatchChallenge> ChallengeList
        {
            get => _challengeList;
            set => SetProperty(ref _challengeList, value, () => ChallengeList);
        }
    }
}
