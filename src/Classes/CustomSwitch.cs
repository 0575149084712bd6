using Xamarin.Forms;

namespace ElneVik.Classes
{
    /// <summary>
    /// Switch whose track the Android renderer paints in the brand colour when on and in grey when
    /// off; the renderer also keeps IsSelected in step with the native control.
    /// </summary>
    public class CustomSwitch : Switch
    {
        public Color SwitchOnColor { get; set; } = Constants.RenriNoColor;

        public Color SwitchOffColor { get; set; } = Color.FromHex("9e9e9e");

        public bool IsSelected { get; set; }
    }
}
