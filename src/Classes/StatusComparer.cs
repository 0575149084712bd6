using System.Collections.Generic;

namespace ElneVik.Classes
{
    /// <summary>
    /// Ascending order of live events: events with no status, then Upcoming, then Current, each
    /// group oldest start first. FeedReader reverses it, so Current events come first.
    /// </summary>
    public class StatusComparer : IComparer<Live>
    {
        static int StatusRank(Live live)
        {
            switch (live.Status)
            {
                case "Current":
                    return 2;
                case "Upcoming":
                    return 1;
                default:
                    return 0;
            }
        }

        public int Compare(Live x, Live y)
        {
            int byStatus = StatusRank(x).CompareTo(StatusRank(y));
            return byStatus != 0 ? byStatus : x.PublicationDate.CompareTo(y.PublicationDate);
        }
    }
}
