using System;
using ElneVik.Classes;
using Xamarin.Forms;

namespace ElneVik.Templates
{
    /// <summary>
    /// Contact form opened from Settings, for an error or suggestion or for a new media source.
    /// </summary>
    public class ContactUs : ContentPage
    {
        private readonly Entities.ContactUs.ContactUsType ContactType;
        private Entry EmailEntry;
        private Editor MessageEditor;

        public ContactUs(Entities.ContactUs.ContactUsType type)
        {
            ContactType = type;
            DrawControls();
        }

        void DrawControls()
        {
            BackgroundColor = Color.Black;

            Label titleLabel = new Label()
            {
                Text = ContactType == Entities.ContactUs.ContactUsType.NewSourceInqury ? "Add media" : "Contact Us",
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(35, 10, 35, 20),
                TextColor = Color.White,
                FontFamily = Constants.FontFamilyBold
            };

            EmailEntry = new Entry()
            {
                Placeholder = "Email",
                Keyboard = Keyboard.Email,
                BackgroundColor = Color.White,
                FontFamily = Constants.FontFamily
            };

            MessageEditor = new Editor()
            {
                Placeholder = "Message",
                HeightRequest = 150,
                BackgroundColor = Color.White,
                FontFamily = Constants.FontFamily
            };

            Button sendButton = new Button
            {
                Text = "Send",
                BackgroundColor = Constants.RenriNoColor,
                TextColor = Color.White,
                FontFamily = Constants.FontFamily
            };
            sendButton.Clicked += SendButton_Clicked;

            Button closeButton = new Button
            {
                Text = "Close",
                BackgroundColor = Color.Black,
                TextColor = Color.White,
                FontFamily = Constants.FontFamily
            };
            closeButton.Clicked += (sender, e) => Navigation.PopModalAsync();

            Content = new StackLayout
            {
                Padding = new Thickness(35, 30, 35, 30),
                Children = { titleLabel, EmailEntry, MessageEditor, sendButton, closeButton }
            };
        }

        /// <summary>
        /// Nothing is posted until both fields are filled in; the page closes once the message is
        /// sent.
        /// </summary>
        async void SendButton_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(EmailEntry.Text) || string.IsNullOrWhiteSpace(MessageEditor.Text))
            {
                await DisplayAlert("Missing information", "Please, write your email and your message", "Close");
                return;
            }

            bool sent = false;
            try
            {
                sent = await Classes.ContactUs.SetContactUs(new Entities.ContactUs
                {
                    Email = EmailEntry.Text,
                    Message = MessageEditor.Text,
                    Type = ContactType
                });
            }
            catch (Exception ex)
            {
                Logging.WriteExceptionLogging(ex);
            }

            if (sent)
            {
                await DisplayAlert("Message sent", "Thank you! We will get back to you soon.", "Close");
                await Navigation.PopModalAsync();
            }
            else
            {
                await DisplayAlert("An error has occurred", "Your message could not be sent. Please, try again later.", "Close");
            }
        }
    }
}
