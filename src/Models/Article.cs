/*
 * Article record kept both in Firestore and in a local SQLite table. The attributes decide which
 * store sees each property. Firestore maps fields by their MapTo names and puts the document id
 * into ID. SQLite keys rows by its own auto-incremented LocalId, which Firestore never sees.
 * IsFavorite and IsBusy go through the base class's SetProperty, so bound views can follow their
 * changes.
 */
using Plugin.CloudFirestore.Attributes;
using SQLite;
using System;
using Xamarin.Forms;

namespace ZenroTix.Models
{
    public class Article : BaseModel, IEntity
    {
        public static string CollectionPath = "articles";

        #region Properties
        bool _isFavorite;
        bool _isBusy;

        [PrimaryKey, AutoIncrement, Ignored]
        public int LocalId { get; set; }

        [Id]
        public string ID { get; set; }

        [MapTo("title")]
        public string Title { get; set; }

        [MapTo("blurb")]
        public string Blurb { get; set; }

        [MapTo("image_url")]
        public string ImageUrl { get; set; }

        [MapTo("source")]
        public string Source { get; set; }

        /// <summary>
        /// Mapped in Firestore but left out of the SQLite table, so an article read back from the
        /// local cache carries the default date here.
        /// </summary>
        [MapTo("date_added"), Ignore]
        public DateTime DateAdded { get; set; }

        [Ignored, Ignore]
        public ImageSource ImageSource { get; set; }

        [Ignored]
        public bool IsFavorite
        {
            get => _isFavorite;
            set => SetProperty(ref _isFavorite, value, () => IsFavorite);
        }

        [Ignored, Ignore]
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value, () => IsBusy);
        }

        [MapTo("date_favorited")]
        public DateTime DateFavorited { get; set; }
        #endregion
        public Article()
        {

        }
    }
}
