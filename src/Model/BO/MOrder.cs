using System.Collections.Generic;

namespace JALVINO.Mall.Service.Model.BO
{
    /// <summary>
    /// 已支付的订单
    /// </summary>
    public class MOrder
    {
        /// <summary>
        /// 流水号
        /// </summary>
        public string FlowNo { get; set; }

        /// <summary>
        /// 会员卡号
        /// </summary>
        public string CardId { get; set; }

        /// <summary>
        /// 会员openId
        /// </summary>
        public string OpenId { get; set; }

        /// <summary>
        /// 支付金额（元）
        /// </summary>
        public decimal PayAmt { get; set; }

        /// <summary>
        /// 销售明细
        /// </summary>
        public List<MItem> Items { get; set; }
    }
}
