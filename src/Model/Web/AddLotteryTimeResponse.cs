using System.Collections.Generic;

namespace JALVINO.Mall.Service.Model.Web
{
    /// <summary>
    /// 增加抽奖次数的返回
    /// </summary>
    public class AddLotteryTimeResponse : ResponseBase
    {
        /// <summary>
        /// 2001 时为已接收的订单号
        /// </summary>
        public List<string> data { get; set; }
    }
}
