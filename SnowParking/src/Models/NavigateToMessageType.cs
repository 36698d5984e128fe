/*
 * Navigation message kinds; a change of active tab is the only one.
 */
namespace SnowParking.Models
{
    public enum NavigateToMessageType
    {
        ActiveTabChanged
    }
}
