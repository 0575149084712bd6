/*
 * Android renderer for CustomSwitch that tints the switch track with the element's SwitchOnColor
 * or SwitchOffColor, depending on the checked state. OnElementChanged applies the first tint and
 * subscribes to the native CheckedChange event. OnCheckedChange re-tints the track and copies the
 * state back to the element. Dispose unsubscribes. Both handlers share the cast element stored in
 * the view field.
 */
using Android.Widget;
using Android.Content;
using ElneVik.Droid.CustomRenderers;
using Xamarin.Forms.Platform.Android;
using ElneVik.Classes;
using Android.OS;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CustomSwitch), typeof(CustomSwitchRenderer))]
namespace ElneVik.Droid.CustomRenderers
{
    public class CustomSwitchRenderer : SwitchRenderer
    {
        public CustomSwitchRenderer(Context context) : base(context) { }

        CustomSwitch view;
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Switch> e)
        {
            base.OnElementChanged(e);

            // Re-attachment and detachment return early, so tinting and subscribing happen only
            // when an element is first attached.
            if (e.OldElement != null || e.NewElement == null)
            {
                return;
            }
            view = (CustomSwitch)Element;
            // Needs API 16 or later and an existing native control; otherwise the switch keeps its
            // default colors and OnCheckedChange is never subscribed.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.JellyBean && Control != null)
            {
                if (Control.Checked)
                {
                    // SrcAtop paints the color only over the drawable's existing pixels, so the
                    // track keeps its shape.
                    Control.TrackDrawable.SetColorFilter(view.SwitchOnColor.ToAndroid(), Android.Graphics.PorterDuff.Mode.SrcAtop);
                }

                else
                {
                    Control.TrackDrawable.SetColorFilter(view.SwitchOffColor.ToAndroid(), Android.Graphics.PorterDuff.Mode.SrcAtop);
                }

                Control.CheckedChange += OnCheckedChange;
            }
        }

        private void OnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // Pushes the native state to IsToggled first, then re-tints and mirrors it into
            // IsSelected.
            Element.IsToggled = Control.Checked;
            if (Control.Checked)
            {
                Control.TrackDrawable.SetColorFilter(view.SwitchOnColor.ToAndroid(), Android.Graphics.PorterDuff.Mode.SrcAtop);
            }
            else
            {
                Control.TrackDrawable.SetColorFilter(view.SwitchOffColor.ToAndroid(), Android.Graphics.PorterDuff.Mode.SrcAtop);
            }

            view.IsSelected = Control.Checked;
        }

        protected override void Dispose(bool disposing)
        {
            // Removes the handler so the native control no longer references this renderer after
            // disposal.
            if (Control != null)
            {
                Control.CheckedChange -= OnCheckedChange;
            }
            base.Dispose(disposing);
        }
    }
}
