namespace JALVINO.Mall.Service.Model.Web
{
    /// <summary>
    /// 中奖记录分页请求
    /// </summary>
    public class WinningRecordRequest : RequestBase
    {
        /// <summary>
        /// 页码，从 1 开始
        /// </summary>
        public int pageNo { get; set; }

        public int pageSize { get; set; }
    }
}
