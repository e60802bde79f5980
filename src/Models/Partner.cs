/*
 * A partner connection in the "partners" collection, linking a user ID to the current user's
 * document ID and nickname. It also holds the partner's nickname, gender, pictures, connection
 * state, upgrade status and challenge tallies. Nickname, Gender, SelfUploadedPicture,
 * SelfUploadedPictureDefault and DisplayPicture notify bound views through BaseModel.SetProperty.
 * DisplayPicture is Firestore-ignored and lives only in memory.
 */
using System;
using Plugin.CloudFirestore.Attributes;

namespace ZenroTix.Models
{
    public class Partner : BaseModel
    {
        /// <summary>
        /// A new object starts with a non-upgraded, level-0 status, so UpgradeStatus is not null
        /// before any data is loaded.
        /// </summary>
        public Partner() 
        {
            UpgradeStatus = new UpgradeStatus() {IsUpgraded = false,UpgradedByUserId = string.Empty, UpgradeLevel = 0};
        }
        public static string CollectionPath = "partners";

        [Id]
        public string ID {get;set;}

        [MapTo("user_id")]
        public string UserId { get;set;}

        [MapTo("current_user_document_id")]
        public string CurrentUserDocumentId  { get; set; }
        

        [MapTo("current_user_nickname")]
        public string CurrentUserNickname { get; set;}        

        private string _nickname;
        [MapTo("nickname")]
        public string Nickname 
        { 
            get
            {
                return this._nickname;
            }
            set
            {
                SetProperty(ref _nickname, value, () => Nickname);
            }
        }

        private string _gender;
        [MapTo("gender")]
        public string Gender {
            get
            {
                return this._gender;
            }
            set
            {
                SetProperty(ref _gender, value, () => Gender);
            }    
        }

        /// <summary>
        /// ProfilePicture and SelfUploadedPicture map to separate keys, and ProfilePicture, a plain
        /// property, raises no change notification.
        /// </summary>
        [MapTo("picture")]
        public string ProfilePicture {get;set;}    

        private string _selfUploadedPicture;
        [MapTo("self_uploaded_picture")]
        public string SelfUploadedPicture 
        { 
            get
            {
                return this._selfUploadedPicture;
            }
            set
            {
                    SetProperty(ref _selfUploadedPicture, value, () => SelfUploadedPicture);
            }
        }

        private bool _selfUploadedPictureDefault;
        [MapTo("self_uploaded_picture_default")]
        public bool SelfUploadedPictureDefault
        {
           get
            {
                return this._selfUploadedPictureDefault;
            }
            set
            {
                SetProperty(ref _selfUploadedPictureDefault, value, () => SelfUploadedPictureDefault);
            }
        }

        [MapTo("is_connected")]
        public bool IsConnected { get; set;}

        [MapTo("upgrade_status")]
        public UpgradeStatus UpgradeStatus {get;set;}

        /// <summary>
        /// Nullable, so a partner with no connection time keeps null instead of DateTime.MinValue.
        /// </summary>
        [MapTo("connected_at")]
        public DateTime? ConnectedAt {get;set;}
        /// <summary>
        /// Challenge points and totals are plain ints with no notification, so bound views don't
        /// refresh when they change.
        /// </summary>
        [MapTo("current_user_challenge_points")]
        public int CurrentUserChallengePoints {get;set;}
        [MapTo("partner_challenge_points")]
        public int PartnerChallengePoints {get;set;}
        [MapTo("received_challenge_total")]
        public int ReceivedChallengeTotal {get;set;}
        [MapTo("sent_challenge_total")]
        public int SentChallengeTotal {get;set;}

        private string _displayPicture;
        [Ignored]
        public string DisplayPicture 
        { 
            get
            {
                return _displayPicture;
            }
            set
            {
                SetProperty(ref _displayPicture, value, () => DisplayPicture);
            }   
        }
    }
}
