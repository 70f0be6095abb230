/*
 * Adds the activity list to the common code and message.
 */
using System.Collections.Generic;

namespace JALVINO.Mall.Service.Model.Web
{
    /// <summary>
    /// 活动列表返回
    /// </summary>
    public class LActivityResponse : ResponseBase
    {
        public List<LActivity> data { get; set; }
    }
}
