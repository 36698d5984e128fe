/*
 * Plain data for one selectable segment: a title, a selection flag and an index.
 */
namespace SnowParking.Models
{
    public class Segment
    {
        public Segment() { }

        public bool IsSelected { get; set; }

        public string Title { get; set; }

        public int SegmentIndex { get; set; }
    }
}
