/*
 * Event data for IDownloadService.DownloadCompleted. It carries the DownloadTrigger passed to the
 * constructor, and its public setter lets a handler replace that value.
 */
using System;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.services.CustomEventArgs;

public class DownloadTriggerEventArgs : EventArgs
{
    public DownloadTriggerEventArgs(DownloadTrigger downloadTrigger)
    {
        DownloadTrigger = downloadTrigger;
    }

    public DownloadTrigger DownloadTrigger { get; set; }
}
