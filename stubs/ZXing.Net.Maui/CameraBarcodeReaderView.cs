// Stand-in for ZXing.Net.Maui.Controls (not served here): CameraBarcodeReaderView and UseBarcodeReader.
// There is no camera; a host "shows" a code to the view by calling Detect(text).
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace ZXing.Net.Maui.Controls;

public class CameraBarcodeReaderView : View
{
    public static readonly BindableProperty OptionsProperty =
        BindableProperty.Create(nameof(Options), typeof(BarcodeReaderOptions), typeof(CameraBarcodeReaderView), new BarcodeReaderOptions());

    public event EventHandler<BarcodeDetectionEventArgs> BarcodesDetected;

    public BarcodeReaderOptions Options
    {
        get => (BarcodeReaderOptions)GetValue(OptionsProperty);
        set => SetValue(OptionsProperty, value);
    }

    /// <summary>The camera sees a QR code holding text: raises BarcodesDetected when the options read QR codes.
    /// Returns whether the event was raised.</summary>
    public bool Detect(string text)
    {
        ArgumentNullException.ThrowIfNull(text);
        if ((Options?.Formats & BarcodeFormats.QrCode) == 0)
        {
            return false;
        }

        BarcodesDetected?.Invoke(this, new BarcodeDetectionEventArgs([new BarcodeResult(text, BarcodeFormats.QrCode)]));
        return true;
    }
}

public static class AppBuilderExtensions
{
    /// <summary>The real call registers the camera view's native handler; the stand-in view needs none, so the
    /// builder is returned as it is.</summary>
    public static MauiAppBuilder UseBarcodeReader(this MauiAppBuilder builder) => builder;
}
