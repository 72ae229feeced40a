/*
 * A marker interface with no members, implemented by Spider.
 */
namespace Syrenor.Spider.Controls.Threading
{
    public interface ISpider
    {
    }
}
