/*
 * Treats two Feed objects as equal when their Id values match, and hashes by Id so that equal
 * feeds hash alike; a null feed throws.
 */
using FFImageLoading.Forms;
using System.Collections.Generic;

namespace ElneVik.Classes
{
    public class FeedComparerById : IEqualityComparer<Feed>
    {
        public bool Equals(Feed x, Feed y)
        {
            return x.Id == y.Id;
        }

        public int GetHashCode(Feed obj)
        {
            return obj.Id.GetHashCode();
        }
    }

}
