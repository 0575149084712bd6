/*
 * Builds a language picker page: after the XAML loads and the named controls are looked up,
 * SetControls adds one radio button per default language to the radio group, sorted by name. Each
 * radio carries its language, so a check event can store that language's Id as the app preference.
 * Handle_Clicked pops the modal page and raises OnPageClosed. InitializeComponent must run before
 * SetControls, because radioGroup is only assigned there.
 */
#pragma warning disable 1591

namespace ElneVik.Templates {
    using System;
    using System.Linq;
    using ElneVik.Classes;
    using Syncfusion.XForms.Buttons;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    /// <summary>
    /// Radio button that carries the Language it stands for, so Radio_StateChanged can read it back
    /// from the sender.
    /// </summary>
    public class CustomRadioButton : global::Syncfusion.XForms.Buttons.SfRadioButton {
        
        public CustomRadioButton() {
        }
        public ElneVik.Classes.Language AssociatedLanguage { get; set; }
    }
    
    public class AppLanguageSelection : global::Xamarin.Forms.ContentPage {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private Xamarin.Forms.StackLayout stackMain;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private Syncfusion.XForms.Buttons.SfRadioGroup radioGroup;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private Xamarin.Forms.Button @continue;

        public AppLanguageSelection() {
            this.InitializeComponent();
            this.SetControls();
        }

        private void SetControls() {
            foreach (var ln in ElneVik.Classes.Constants.DefaultLanguages.OrderBy(x => x.Name))
            {
                // Only the entry with Id "en" starts checked, and if no default language has that
                // Id none is. IsChecked is set before StateChanged is subscribed, so this first
                // check does not write the preference.
                var rb = new CustomRadioButton { Text = ln.Name, IsChecked = ln.Id.Equals("en"), AssociatedLanguage = ln, TextColor = Color.White };
                rb.StateChanged += new EventHandler<Syncfusion.XForms.Buttons.StateChangedEventArgs>(Radio_StateChanged);
                radioGroup.Children.Add(rb);
            }
        }

        void Radio_StateChanged(object sender, Syncfusion.XForms.Buttons.StateChangedEventArgs e)
        {
            // The radio that becomes checked sets the app's language.
            if (e.IsChecked == true)
            {
                // The cast holds for every radio added in SetControls.
                Languages.SetAppLanguagePreferenceValue(((CustomRadioButton)sender).AssociatedLanguage.Id);
            }
        }

        public delegate void OnPageClose(EventArgs e);

        public event OnPageClose OnPageClosed;

        void Handle_Clicked(object sender, System.EventArgs e) {
            Navigation.PopModalAsync();
            // Subscribers receive null rather than an EventArgs instance.
            OnPageClosed?.Invoke(null);
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(AppLanguageSelection));
            stackMain = this.FindByName<Xamarin.Forms.StackLayout>("stackMain");
            radioGroup = this.FindByName<Syncfusion.XForms.Buttons.SfRadioGroup>("radioGroup");
            @continue = this.FindByName<Xamarin.Forms.Button>("continue");
        }
    }
}
