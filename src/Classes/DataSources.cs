/*
 * Holds app-wide feed readers and the advertising collection in static fields, creating each on
 * first access so every caller shares one instance. The news reader's load is waited on, while the
 * live reader is returned as its load runs. Advertising items are rebuilt once they are older than
 * 30 minutes.
 */
using Xamarin.Forms;
using ElneVik.Classes;
using System;

namespace ElneVik.Classes
{
    public class DataSources
    {
        const int PageSize = 100;

        static FeedReader _NewsFeed;

        static FeedReader _LiveFeed;

        static FeedReader _FavoritesFeed;

        static AdvertisingCollection _AdvertisingItems;

        static DateTime _AdvertisingItemsLastUpdate = DateTime.MinValue;


        public static FeedReader NewsFeed
        {
            get
            {
                if (_NewsFeed == null)
                {
                    FeedReader fr = new FeedReader(FeedReader.FeedReaderType.Feed);
                    // Wait blocks the first caller until the load task completes.
                    fr.GetFeedsFromDDBB(true).Wait();
                    _NewsFeed = fr;
                }
                return _NewsFeed;
            }
        }

        public static FeedReader LiveFeed
        {
            get
            {
                if (_LiveFeed == null)
                {
                    FeedReader fr = new FeedReader(FeedReader.FeedReaderType.Live);
                    // This task is not waited on, so the reader is cached and returned while
                    // loading continues.
                    fr.GetFeedsFromDDBB(true);
                    _LiveFeed = fr;
                }
                return _LiveFeed;
            }
        }

        public static FeedReader FavoritesFeed
        {
            get
            {
                if (_FavoritesFeed == null)
                {
                    FeedReader fr = new FeedReader();
                    fr.GetFavouritesFromDDBB();
                    _FavoritesFeed = fr;
                }
                return _FavoritesFeed;
            }
        }

        public static AdvertisingCollection AdvertisingItems
        {
            get
            {
                // An access 31 minutes after the last build fetches again; one at exactly 30
                // minutes does not.
                if (_AdvertisingItems == null || (DateTime.Now - _AdvertisingItemsLastUpdate).TotalMinutes > 30)
                {
                    AdvertisingCollection ac = new AdvertisingCollection();
                    ac.GetAdvertisingItems();
                    _AdvertisingItemsLastUpdate = DateTime.Now;
                    _AdvertisingItems = ac;
                }
                return _AdvertisingItems;
            }
        }
    }
}
