namespace SnowParking.Models
{
    /// <summary>
    /// The tabs of the main page; Startup is the value before the first tab is chosen. Tab labels
    /// and the "TabBarIcon{tab}.png" names come from these names.
    /// </summary>
    public enum TabType
    {
        Startup,
        Home,
        Map,
        Settings
    }
}
