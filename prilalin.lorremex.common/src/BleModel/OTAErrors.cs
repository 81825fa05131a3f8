/*
 * Error codes 1 to 11 for an over-the-air update; no member has value 0, the enum's default.
 */
namespace prilalin.lorremex.common.BleModel
{
    public enum OTAErrors
    {
        stm_disconnected = 1,

        stm_reply_timeout = 2,

        safe_mode_timeout = 3,

        ymodem_receive_err = 4,

        file_download_timeout = 5,

        init_download_err = 6,

        install_esp_img_err = 7,

        file_upload_timeout = 8,

        unknown_err = 9,

        init_upload_err = 10,

        ymodem_transmit_err = 11
    }
}
