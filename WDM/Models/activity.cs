/*
 * Two values, gotowork and gotorest, passed to notification scheduling as the current activity.
 */
namespace WDM.Models
{
    public enum activity
    {
        gotowork,
        gotorest
    }
}
