/*
 * The colour choices for a Chevron; SnowStatusView uses DarkGray.
 */
namespace SnowParking.Controls
{
    public enum ChevronType
    {
        Blue,
        DarkGray,
        Gray
    }
}
