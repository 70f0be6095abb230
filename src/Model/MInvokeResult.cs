namespace JALVINO.Mall.Service.Model
{
    /// <summary>
    /// 服务调用结果
    /// </summary>
    public class MInvokeResult
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// 消息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 返回码
        /// </summary>
        public int Code { get; set; }

        /// <summary>
        /// 返回数据
        /// </summary>
        public object Result { get; set; }
    }
}
