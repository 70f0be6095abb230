namespace JALVINO.Mall.Service.Model.DB
{
    /// <summary>
    /// 奖品档次
    /// </summary>
    public class PrizeItem
    {
        /// <summary>
        /// 抽奖活动ID
        /// </summary>
        public long lottery_activity_id { get; set; }

        /// <summary>
        /// 订单金额门槛（分）
        /// </summary>
        public int order_amount { get; set; }

        /// <summary>
        /// 赠送次数
        /// </summary>
        public int git_value { get; set; }
    }
}
