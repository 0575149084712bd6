/*
 * Maps a feed item's read state to the opacity it is drawn with.
 */
namespace ElneVik.Classes
{
    public class Images
    {

        /// <summary>
        /// Read items get 0.3, unread ones 0.7.
        /// </summary>
        public static double GetOpacityFromFeedRead(bool isRead)
        {
            try
            {
                if (isRead)
                {
                    return 0.3;
                }
                else
                {
                    return 0.7;
                }
            }
            catch
            {
                throw;
            }

        }
    }
}
