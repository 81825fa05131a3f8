/*
 * Models popup messages read from JSON as a set of culture-specific texts that share one validity
 * window, a key and a recurrence flag. Create hands the JSON to JsonHelper. PopupInfoWithTiming
 * copies one text entry and attaches the shared timing, so a single entry carries its own window.
 */
using System;
using prilalin.lorremex.common.Helpers;

namespace prilalin.lorremex.common.Dtos;

public class PopupInfoDto
{
    public PopupInfo[] Infos { get; set; }
    public PopupInfoTiming Timing { get; set; }

    public static PopupInfoDto Create(string json) =>
        JsonHelper.Deserialize<PopupInfoDto>(json);
}

public class PopupInfoTiming
{
    // Time stamp format
    public long ValidFromTimestamp { get; set; }
    
    public long ValidToTimestamp { get; set; }

    public DateTime ValidFrom
    {
        get
        {
            // The seconds are added to the UTC epoch, and the result stays UTC. For
            // example, 86400 gives one day past the UTC midnight epoch.
            return DateTime.UnixEpoch.AddSeconds(ValidFromTimestamp);
        }
    }

    public DateTime ValidTo
    {
        get
        {
            return DateTime.UnixEpoch.AddSeconds(ValidToTimestamp);
        }
    }
    
    public bool Recurrent { get; set; }
    public string Key { get; set; }
}

public class PopupInfo
{
    public string Culture { get; set; }
    public string Header { get; set; }
    public string Body { get; set; }
    public string Image { get; set; }
}

public class PopupInfoWithTiming: PopupInfo
{
    /// <summary>
    /// The four text fields are copied and the same timing object is kept, so entries built from
    /// one DTO share it rather than clones. A null info throws NullReferenceException.
    /// </summary>
    public PopupInfoWithTiming(PopupInfo info, PopupInfoTiming timing)
    {
        Culture = info.Culture;
        Header = info.Header;
        Body = info.Body;
        Image = info.Image;
        Timing = timing;
    }
    
    public PopupInfoTiming Timing { get; set; }
}
