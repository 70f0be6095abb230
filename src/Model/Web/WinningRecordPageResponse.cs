/*
 * Adds one page of winning records to the common code and message.
 */
using System.Collections.Generic;

namespace JALVINO.Mall.Service.Model.Web
{
    /// <summary>
    /// 中奖记录分页返回
    /// </summary>
    public class WinningRecordPageResponse : ResponseBase
    {
        public List<LWinningRecordIndex> records { get; set; }
    }
}
