using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZenroTix.Models
{
    /// <summary>
    /// A purchased pack with its challenges, also saved to the local database as JSON.
    /// </summary>
    public class PurchasedChallengePackGroup : BaseModel
    {
        public string PackName { get; set; }
        public bool IsPremium { get; set; }

        public int ChallengeCount { get; set; }
        public List<ChallengePack> ChallengeList { get; set; }

        bool _isDetailVisible;
        int _detailVisibleChanges;
        /// <summary>
        /// Excluded from JSON, so a pack loaded from the local database always starts collapsed.
        /// </summary>
        [JsonIgnore]//Gets ignored for serialize process while get saved to local db
        public bool IsDetailVisible
        {
            get => _isDetailVisible;
            set
            {
                // Same delayed collapse as the category group: showing is immediate, hiding waits
                // 250 ms and is dropped when a later change came first.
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
    }
}
