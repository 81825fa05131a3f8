/*
 * Holds five fixed cancellation timeout values, rising from 3000 to 60000; each is an
 * expression-bodied property, so every read returns the same literal.
 */
namespace prilalin.lorremex.BLE.ConnectionWrapper;

public static class BleServiceWrapperConsts
{
    public static int KnownDeviceConnectionCancellationTokenTimeout => 3000;
    public static int DefaultCancellationTokenTimeout => 5000;
    public static int MediumCancellationTokenTimeout => 10000;
    public static int LongCancellationTokenTimeout => 30000;
    public static int VeryLongCancellationTokenTimeout => 60000;
}
