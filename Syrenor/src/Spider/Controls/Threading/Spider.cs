namespace Syrenor.Spider.Controls.Threading
{
    /// <summary>
    /// The crawler that owns the converter's browsers. The converter only creates it.
    /// </summary>
    public class Spider : ISpider
    {
    }
}
