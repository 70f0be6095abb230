/*
 * Adds one page of lottery records to the common code and message.
 */
using System.Collections.Generic;

namespace JALVINO.Mall.Service.Model.Web
{
    /// <summary>
    /// 抽奖记录分页返回
    /// </summary>
    public class LRecordPageResponse : ResponseBase
    {
        public List<LRecordIndex> records { get; set; }
    }
}
