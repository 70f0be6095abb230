namespace JALVINO.Mall.Service.Model.Web
{
    /// <summary>
    /// 营销接口的请求体，data 为 AES 加密的参数
    /// </summary>
    public class RequestData
    {
        public string shopId { get; set; }

        public string timestamp { get; set; }

        public string data { get; set; }
    }
}
