// Stand-in for the MaterialDesignThemes package, which this machine's NuGet registry does not
// serve. It holds only what JalbeNex uses: PackIconKind and a PackIcon that draws a plain filled
// circle in its Foreground, whatever its Kind, so the connection colour shows and the icon takes
// clicks.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    public enum PackIconKind
    {
        Usb
    }

    public class PackIcon : Control
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(PackIconKind), typeof(PackIcon), new FrameworkPropertyMetadata(PackIconKind.Usb));

        static PackIcon()
        {
            // A new Foreground repaints the icon, so the colour set by the connection status shows.
            ForegroundProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(
                SystemColors.ControlTextBrush, FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.AffectsRender));
        }

        public PackIconKind Kind
        {
            get => (PackIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            double radius = Math.Min(ActualWidth, ActualHeight) / 2;
            drawingContext.DrawEllipse(Foreground, null, new Point(ActualWidth / 2, ActualHeight / 2), radius, radius);
        }
    }
}
