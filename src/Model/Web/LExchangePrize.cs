namespace JALVINO.Mall.Service.Model.Web
{
    /// <summary>
    /// 兑奖请求
    /// </summary>
    public class LExchangePrize : RequestBase
    {
        /// <summary>
        /// 中奖记录ID
        /// </summary>
        public long id { get; set; }
    }
}
