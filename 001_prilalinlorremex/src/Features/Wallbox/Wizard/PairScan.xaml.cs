using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.Components;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Models;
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
}
