/*
 * Feed adds text fields and three flags to a card; each flag setter raises PropertyChanged only
 * when the value really changes, and the toggle methods change a flag and then save the whole feed
 * through RenriNoDDBB.InsertUpdateData, so a bound view updates before the write.
 */
using System;
using System.ComponentModel;
using static ElneVik.Classes.DDBB;

namespace ElneVik.Classes
{
    public class Feed : CardLink
    {
        private bool _IsNew;
        private bool _Favourite;
        public bool _Read;

        /// <summary>
        /// Because the base event is virtual, handlers added through a CardLink reference also land
        /// in this field, which the setters raise.
        /// </summary>
        public override event PropertyChangedEventHandler PropertyChanged;

        public const int FeedHeight = 250;

        public string Title { get; set; }

        public string Description { get; set; }

        public string Category { get; set; }

        public string Language { get; set; }

        public string Type { get; set; }

        public string SourceName { get; set; }

        public bool IsFirstTime { get; set; }

        public string InnerType = "News";

        public bool IsNew
        {
            get { return this._IsNew; }
            set
            {
                // Skipping equal values avoids redundant notifications and repeated view
                // refreshes.
                if (this._IsNew != value)
                {
                    this._IsNew = value;

                    // The delegate is null while nobody is subscribed.
                    if (this.PropertyChanged != null)
                    {
                        this.PropertyChanged(this, new
                        PropertyChangedEventArgs
                            ("IsNew"));
                    }
                }
            }
        }

        public bool Favourite
        {
            get { return this._Favourite; }
            set
            {
                if (this._Favourite != value)
                {
                    this._Favourite = value;
                    if (this.PropertyChanged != null)
                    {
                        this.PropertyChanged(this, new
                        PropertyChangedEventArgs
                            ("Favourite"));
                    }
                }
            }
        }

        public bool Read
        {
            get { return this._Read; }
            set
            {
                if (this._Read != value)
                {
                    this._Read = value;
                    if (this.PropertyChanged != null)
                    {
                        this.PropertyChanged(this, new
                        PropertyChangedEventArgs
                            ("Read"));
                    }
                }
            }
        }

        public void FavouriteToggle()
        {
            this.Favourite = !this.Favourite;
            RenriNoDDBB.InsertUpdateData<Feed>(this, true);
        }

        public void ReadToggle()
        {
            this.Read = !this.Read;
            // Reading clears the new mark; unreading leaves IsNew as it is. Example: Read false
            // and IsNew true becomes Read true and IsNew false, with two notifications before the
            // save.
            if (this.Read == true)
            {
                this.IsNew = false;
            }
            RenriNoDDBB.InsertUpdateData<Feed>(this, true);
        }

        /// <summary>
        /// Only clears IsNew and never sets it back to true, then saves.
        /// </summary>
        public void NewToggle()
        {
            this.IsNew = false;
            RenriNoDDBB.InsertUpdateData<Feed>(this, true);
        }
    }
}
