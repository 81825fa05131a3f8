// Stand-in for ZXing.Net.Maui (not served here): reader options, barcode formats and the detection result.
namespace ZXing.Net.Maui;

[Flags]
public enum BarcodeFormats
{
    QrCode = 1,
    TwoDimensional = QrCode
}

public class BarcodeReaderOptions
{
    public BarcodeFormats Formats { get; init; } = BarcodeFormats.QrCode;

    public bool AutoRotate { get; init; }

    public bool Multiple { get; init; }
}

public class BarcodeResult
{
    /// <summary>
    /// Connecting means a shared fixture stack, so every test first drops any connection an earlier
    /// test of this class left open.
    /// </summary>
    public BarcodeResult(string value, BarcodeFormats format)
    {
        Value = value;
        Format = format;
    }

    public string Value { get; }

    public BarcodeFormats Format { get; }
}

public class BarcodeDetectionEventArgs : EventArgs
{
    public BarcodeDetectionEventArgs(BarcodeResult[] results)
    {
        Results = results;
    }

    public BarcodeResult[] Results { get; }
}
