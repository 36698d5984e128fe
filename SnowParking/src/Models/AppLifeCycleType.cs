/*
 * The three app lifecycle stages that SendAppLifeCycleMessage takes.
 */
namespace SnowParking.Models
{
    public enum AppLifeCycleType
    {
        OnStart,
        OnSleep,
        OnResume
    }
}
