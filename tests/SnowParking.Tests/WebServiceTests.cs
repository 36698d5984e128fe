/*
 * Serves a JSON notice list from a local NoticesServer and checks that WebService.GetNotices turns
 * a complete entry into a notice while dropping one without a title.
 */
using System.Threading.Tasks;
using SnowParking.Services;
using Xunit;

namespace SnowParking.Tests
{
    public class WebServiceTests
    {
        [Fact]
        public async Task ServedNoticesBecomeNoticesAndAnIncompleteOneIsSkipped()
        {
            using var server = new NoticesServer();
            // The second entry is written by hand with no title field, so only the first should
            // come back.
            server.Json = NoticesServer.Notices(
                NoticesServer.Notice("Snow emergency declared", -1, 11),
                "{\"date\":\"today\",\"description\":\"no title\",\"noticetype\":\"Notice\",\"publishDate\":\"2026-01-01T00:00:00\",\"expireDate\":\"2026-01-02T00:00:00\"}");

            var notices = await new WebService().GetNotices(server.Url);

            var notice = Assert.Single(notices);
            Assert.Equal("Snow emergency declared", notice.Title);
            Assert.Equal("Snow emergency declared link", notice.LinkText);
            Assert.True(notice.IsActive);
        }
    }
}
