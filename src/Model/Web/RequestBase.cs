namespace JALVINO.Mall.Service.Model.Web
{
    /// <summary>
    /// 营销接口请求的公共部分
    /// </summary>
    public class RequestBase
    {
        public string shopId { get; set; }

        /// <summary>
        /// 毫秒时间戳
        /// </summary>
        public long timestamp { get; set; }
    }
}
