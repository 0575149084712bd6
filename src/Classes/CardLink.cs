/*
 * Base for stored link cards, keyed by Id as the SQLite primary key, with a virtual change event
 * that derived cards override and raise.
 */
using System;
using System.ComponentModel;
using SQLite;

namespace ElneVik.Classes
{
    public abstract class CardLink : INotifyPropertyChanged
    {
        private string _ImageURL;

        [PrimaryKey]
        public string Id { get; set; }

        public string Link { get;set; }

        public string ImageURL {

            get {
                // Null and empty stored values both yield the placeholder constant; the setter
                // keeps the raw value.
                if (!string.IsNullOrEmpty(this._ImageURL))
                {
                    return this._ImageURL;
                }
                else
                {
                    return Constants.RenrinoImagePlaceHolder;
                }
            }
            set {
                this._ImageURL = value;
            }
        }
        public DateTime PublicationDate { get; set; }

        public virtual event PropertyChangedEventHandler PropertyChanged;
    }
}
