/*
 * Looks up display text for a key in Constants.Translate.Translations. It picks the table by the
 * current culture's two-letter language code, falls back to the en table, and finally returns the
 * key itself. The same lookup is offered three ways: as a XAML markup extension, as a binding
 * converter and as a string extension method.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneVik.Classes
{
    /// <summary>
    /// Makes Text the content property, so XAML can pass the key without naming Text.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // A null key gives null here, while an empty key goes on to the lookup and comes back
            // empty.
            if (Text == null)
                return null;

            return GetStringForCurrentLanguage(Text);
        }
        public static string GetStringForCurrentLanguage(string Text)
        {
            if (Text == "")
            {
                return "";
            }

            // For example, with culture de-DE the code is de. There is no de table, so the key
            // ready comes from en as Let's go!, and an unknown key such as xyz is returned
            // unchanged as xyz.
            var lang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            if (Constants.Translate.Translations.ContainsKey(lang))
            {
                if (Constants.Translate.Translations[lang].ContainsKey(Text))
                {
                    return Constants.Translate.Translations[lang][Text];
                }
                else if (Constants.Translate.Translations["en"].ContainsKey(Text))
                {
                    return Constants.Translate.Translations["en"][Text];
                }
            }
            else
            {
                if (Constants.Translate.Translations["en"].ContainsKey(Text))
                {
                    return Constants.Translate.Translations["en"][Text];
                }
            }

            return Text;
        }
    }

    public class TranslateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null bound value gives an empty string. ConvertBack translates again rather than
            // reversing the conversion.
            return TranslateExtension.GetStringForCurrentLanguage(value?.ToString() ?? "");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return TranslateExtension.GetStringForCurrentLanguage(value.ToString());
        }
    }

    public static class TranslateStringExtensions
    {
        /// <summary>
        /// Lets a key be translated in place, e.g. "ready".GetStringForCurrentLanguage().
        /// </summary>
        public static string GetStringForCurrentLanguage(this string text)
        {
            return TranslateExtension.GetStringForCurrentLanguage(text);
        }
    }
}
