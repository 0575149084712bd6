using System;

namespace ElneVik.Templates
{
    /// <summary>
    /// Extension helpers for comparing and searching text without regard to accents or case.
    /// </summary>
    internal static class StringExtensions
    {
        /// <summary>
        /// A null s throws on Normalize. The result may differ in length from the input, e.g. "É"
        /// becomes "e". ToLower uses the current culture, so results can vary by device locale.
        /// </summary>
        public static String RemoveDiacritics(this String s)
        {
            //Divide the unicode input in 2 parts: a 'character' and a 'diacritical' part
            String normalized = s.Normalize(System.Text.NormalizationForm.FormD);

            //define a builder
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            // Works per UTF-16 char, so surrogate pairs pass through unchanged.
            for (int i = 0; i < normalized.Length; i++)
            {
                // keep every character that is not a diacritical mark
                if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(normalized[i]) != System.Globalization.UnicodeCategory.NonSpacingMark)
                {
                    builder.Append(normalized[i]);
                }
            }
            //make sure result is all lower cases, and back to normal Unicode characters using NormalizationForm.FormC
            return builder.ToString().Normalize(System.Text.NormalizationForm.FormC).ToLower();
        }
    }
}
