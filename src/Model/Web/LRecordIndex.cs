/*
 * One lottery record; CreatedTimeString is plain storage and is not computed from createdTime by
 * this class.
 */
namespace JALVINO.Mall.Service.Model.Web
{
    /// <summary>
    /// 抽奖记录
    /// </summary>
    public class LRecordIndex
    {
        public string orderNo { get; set; }

        /// <summary>
        /// 毫秒时间戳
        /// </summary>
        public long createdTime { get; set; }

        public string CreatedTimeString { get; set; }
    }
}
