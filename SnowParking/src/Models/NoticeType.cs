/*
 * Notice kinds; the enum has a single member, Notice.
 */
namespace SnowParking.Models
{
    public enum NoticeType
    {
        Notice
    }
}
