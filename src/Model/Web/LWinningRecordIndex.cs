/*
 * One winning record; the two string properties are plain storage, never computed here from
 * cashTime or createdTime.
 */
namespace JALVINO.Mall.Service.Model.Web
{
    /// <summary>
    /// 中奖记录
    /// </summary>
    public class LWinningRecordIndex
    {
        public long id { get; set; }

        public string prizeName { get; set; }

        /// <summary>
        /// 兑奖时间，0 为未兑奖
        /// </summary>
        public long cashTime { get; set; }

        public long createdTime { get; set; }

        public string CashTimeString { get; set; }

        public string CreatedTimeString { get; set; }
    }
}
