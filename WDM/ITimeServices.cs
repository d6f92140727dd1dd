/*
 * Declares a lookup of the device's time difference to a driver's base state.
 */
namespace WDM
{
    public interface ITimeServices
    {
        double getTimeDifference(string driversBaseTimeZone);
    }
}
