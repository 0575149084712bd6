// Part of the Android device stand-in: gives each shown Switch and WebView its renderer, the app's
// own where it exports one for the element's type ([assembly: ExportRenderer]), else the stand-in's.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Device
{
    static class Renderers
    {
        static readonly ConditionalWeakTable<VisualElement, object> attached = new ConditionalWeakTable<VisualElement, object>();
        static Dictionary<Type, Type> exported;

        public static object Of(VisualElement element) => attached.TryGetValue(element, out var renderer) ? renderer : null;

        /// <summary>Attaches renderers to the views that have none; true when any was attached.</summary>
        public static bool Attach(IEnumerable<View> views, Android.Content.Context context, Assembly app)
        {
            exported = exported ?? app.GetCustomAttributes<ExportRendererAttribute>().ToDictionary(x => x.Element, x => x.Renderer);
            bool any = false;
            foreach (var view in views.Where(v => (v is Switch || v is WebView) && Of(v) == null))
            {
                var type = view.GetType();
                while (type != null && !exported.ContainsKey(type))
                    type = type.BaseType;
                var rendererType = type != null ? exported[type] : view is Switch ? typeof(SwitchRenderer) : typeof(WebViewRenderer);
                var renderer = Activator.CreateInstance(rendererType, context);
                attached.Add(view, renderer);
                if (renderer is SwitchRenderer switchRenderer)
                    switchRenderer.SetElement((Switch)view);
                else
                    ((WebViewRenderer)renderer).SetElement((WebView)view);
                any = true;
            }
            return any;
        }

        /// <summary>What a finger on the switch does: the native control toggles.</summary>
        public static void Toggle(Switch toggle) => ((SwitchRenderer)Of(toggle)).Control.Toggle();

        public static string Describe(WebView web)
        {
            var control = (Of(web) as WebViewRenderer)?.Control;
            var settings = control?.Settings;
            return settings == null ? "" : $" (zoom {(settings.SupportZoom ? "on" : "off")}, built-in zoom {(settings.BuiltInZoomControls ? "on" : "off")}, "
                + $"zoom buttons {(settings.DisplayZoomControls ? "shown" : "hidden")}, chrome client {control.ChromeClient?.GetType().Name})";
        }
    }
}
