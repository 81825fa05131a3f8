using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.Components;
using prilalin.lorremex.common.MessagesCenter;
using Microsoft.Extensions.Logging;
using ZXing.Net.Maui;
using ZXing.Net.Maui.Controls;
using prilalin.lorremex.Dto;
using prilalin.lorremex.services.Services;
using Polly;

namespace prilalin.lorremex.Features.Wallbox.Wizard;

public partial class PairScan : BasePage
{
    public PairScan(PairScanViewModel vm)
    {
        BindingContext = vm;

        InitializeComponent();

        // The reader view exists only after InitializeComponent. Options limit scanning to 2D
        // formats with one code per read and decode rotated codes.
        cameraBarcodeReaderView.Options = new BarcodeReaderOptions
        {
            Formats = BarcodeFormats.TwoDimensional,
            AutoRotate = true,
            Multiple = false
        };
    }

    /// <summary>
    /// The reader may raise this off the main thread and once per frame; the first code read is
    /// passed to the view model on the main thread, which checks it and goes on with the pairing.
    /// </summary>
    private void OnBarcodesDetected(object sender, BarcodeDetectionEventArgs e)
    {
        var code = e.Results?.FirstOrDefault()?.Value;
        if (string.IsNullOrEmpty(code))
        {
            return;
        }

        Dispatcher.Dispatch(() => ((PairScanViewModel)BindingContext).BarcodeDetectedCommand.Execute(code));
    }
}
