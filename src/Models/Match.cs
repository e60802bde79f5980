/*
 * Combines one question's data with the current user's and the partner's answers for display,
 * giving texts, intensities and actions for each side. The loaded values are plain
 * auto-properties. IncludeInGame, DoneIt, CanRefresh, DisplayCommand and BackgroundColor notify
 * through BaseModel.SetProperty, so bound views update when these change.
 */
using System.Collections.Generic;

namespace ZenroTix.Models
{
    public class Match : BaseModel
    {
        public string QuestionId { get; set; }
        public string CategoryId { get; set; }
        public string CategoryName { get; set; }
        public string Command { get; set; }
        public string WinkText {get;set;}
        public List<string> CurrentUserType { get; set; }
        public List<string> CurrentUserAction { get; set; }
        public List<string> PartnerAction { get; set; }
        public string DocumentId { get; set; }

        public string CurrentUserQuestionText { get; set; }

        public string PartnerQuestionText { get; set; }

        /// <summary>
        /// Intensities are held as strings here, unlike the int Intensity on Answer, so any value
        /// copied from an answer must be converted to text.
        /// </summary>
        public string CurrentUserIntensity { get; set; }
        public string PartnerIntensity { get; set; }

        /// <summary>
        /// Each backing field below is written only through SetProperty, so every change goes
        /// through BaseModel's notification.
        /// </summary>
        private bool _includeInGame;
        public bool IncludeInGame
        {
            get
            {
                return this._includeInGame;
            }
            set
            {
                SetProperty(ref _includeInGame, value, () => IncludeInGame);
            }
        }

        private bool _doneIt;
        public bool DoneIt
        {
            get    
            {
                return this._doneIt;
            }
            set
            {
                SetProperty(ref _doneIt, value, () => DoneIt);
            }
        }

        private bool _canRefresh;
        public bool CanRefresh 
        {
            get
            {
                return this._canRefresh;
            }
            set
            {
                SetProperty(ref _canRefresh, value, () => CanRefresh);
            }
        }

        private string _displayCommand;
        public string DisplayCommand 
        {
            get
            {
                return this._displayCommand;
            }
            set
            {
                SetProperty(ref _displayCommand, value, () => DisplayCommand);
            }
        }

        /// <summary>
        /// A string rather than a Xamarin.Forms Color, so binding it to a color property needs a
        /// converter or type conversion.
        /// </summary>
        private string _backgroundColor;
        public string BackgroundColor 
        {
            get
            {
                return this._backgroundColor;
            }
            set
            {
                SetProperty(ref _backgroundColor, value, () => BackgroundColor);
            }
        }

    }
}
