/*
 * Android renderer registered through the ExportRenderer attribute, so each NativeCell on Android
 * is drawn by it; GetCellCore hands the work to ViewCellRenderer and rethrows any exception
 * unchanged.
 */
using System;
using Android.Content;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;

[assembly: ExportRenderer(typeof(ElneVik.Classes.NativeCell), typeof(ElneVik.Droid.NativeAndroidCellRenderer))]
namespace ElneVik.Droid
{
    public class NativeAndroidCellRenderer : ViewCellRenderer
    {        
        protected override View GetCellCore(Cell item, View convertView, ViewGroup parent, Context context)
        {
            try
            {
                return base.GetCellCore(item, convertView, parent, context);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
