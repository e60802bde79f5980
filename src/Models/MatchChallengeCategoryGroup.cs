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
        int _detailVisibleChanges;
        public bool IsDetailVisible
        {
            get => _isDetailVisible;
            set
            {
                // Hiding waits 250 ms so the collapse can finish first, while showing happens at
                // once, so a command run on the same tap reads it; the change is raised off the UI
                // thread, and a pending change is dropped when a later one came first.
                if (value) _isDetailVisible = value;
                var change = ++_detailVisibleChanges;
                Task.Run(async () =>
                {
                    await Task.Delay(value ? 0 : 250);
                    if (change != _detailVisibleChanges) return;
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
