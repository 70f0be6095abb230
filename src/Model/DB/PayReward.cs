using System.Collections.Generic;

namespace JALVINO.Mall.Service.Model.DB
{
    /// <summary>
    /// 支付有礼活动及其奖品档次
    /// </summary>
    public class PayReward
    {
        /// <summary>
        /// 条件类型：1 消费满额，2 指定货品，3 指定类别，4 指定品牌
        /// </summary>
        public int condition_type { get; set; }

        /// <summary>
        /// 条件列表（RewardCondition 的 JSON）
        /// </summary>
        public string value { get; set; }

        public List<RewardCondition> Conditions { get; set; }

        public List<PrizeItem> PrizeItems { get; set; }
    }
}
