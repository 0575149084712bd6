using System;
using Xamarin.Forms;

namespace ElneVik.Classes
{
    public enum RateFeedbackResult
    {
        Dismissed,
        Rate,
        Feedback
    }

    public class RateFeedbackEventArgs : EventArgs
    {
        public RateFeedbackResult Result { get; set; }
    }

    /// <summary>
    /// Asks the user to rate the app or send feedback, no more often than Install.ShouldRate allows.
    /// </summary>
    public class Rating
    {
        public event EventHandler<RateFeedbackEventArgs> OnRatingHandler;

        public async void ShowRating(Page page)
        {
            try
            {
                if (!Install.ShouldRate)
                {
                    return;
                }
                Install.RateTimeValue = DateTime.Now;

                string answer = await page.DisplayActionSheet("Do you enjoy " + Constants.AppName + "?", "Not now", null, "Rate", "Feedback");

                RateFeedbackResult result = RateFeedbackResult.Dismissed;
                if (answer == "Rate")
                {
                    result = RateFeedbackResult.Rate;
                    Device.OpenUri(new Uri("market://details?id=" + Constants.AppId));
                }
                else if (answer == "Feedback")
                {
                    result = RateFeedbackResult.Feedback;
                    Device.OpenUri(new Uri("mailto:" + Constants.SupportEmail));
                }
                OnRatingHandler?.Invoke(this, new RateFeedbackEventArgs { Result = result });
            }
            catch (Exception ex)
            {
                Logging.WriteExceptionLogging(ex);
            }
        }
    }
}
