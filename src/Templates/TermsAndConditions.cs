using System;
using ElneVik.Classes;

namespace ElneVik.Templates
{
    /// <summary>
    /// The terms of use and privacy, shown in the app's browser page.
    /// </summary>
    public class TermsAndConditions : NavigationDetail
    {
        public TermsAndConditions() : base(new Uri(Constants.TermsAndConditionsURL), false, false)
        {
        }
    }
}
