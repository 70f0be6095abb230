namespace JALVINO.Mall.Service.Model.Web
{
    /// <summary>
    /// 营销接口返回的公共部分
    /// </summary>
    public class ResponseBase
    {
        /// <summary>
        /// 返回码，1000 为成功
        /// </summary>
        public int code { get; set; }

        public string message { get; set; }
    }
}
