/*
 * Upgrade state embedded as a map in user and partner documents, recording whether the user is
 * upgraded, by which user ID and at what level. Only IsUpgraded raises change notifications.
 */
using Plugin.CloudFirestore.Attributes;

namespace ZenroTix.Models
{
    public class UpgradeStatus : BaseModel
    {
        private bool _isUpgraded;
        [MapTo("is_upgraded")]
        public bool IsUpgraded 
        { 
            get
            {
                return _isUpgraded;
            }
            set
            {
                SetProperty(ref _isUpgraded, value, () => IsUpgraded);
            }
        }

        [MapTo("upgraded_by")]
        public string UpgradedByUserId {get;set;}

        [MapTo("upgrade_level")]
        public int UpgradeLevel {get;set;}
    }
}
