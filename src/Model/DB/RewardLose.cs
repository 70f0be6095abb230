namespace JALVINO.Mall.Service.Model.DB
{
    /// <summary>
    /// 未能上传的抽奖机会（表 reward_lose）
    /// </summary>
    public class RewardLose
    {
        /// <summary>
        /// 流水号
        /// </summary>
        public string flow_no { get; set; }

        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_id { get; set; }

        public string openid { get; set; }

        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 上传标记：1 已上传，2 被拒，3 不满足活动
        /// </summary>
        public string upload_flag { get; set; }

        /// <summary>
        /// 抽奖活动ID，0 为未匹配
        /// </summary>
        public long lottery_activity_id { get; set; }

        /// <summary>
        /// 赠送次数
        /// </summary>
        public int git_value { get; set; }

        /// <summary>
        /// 订单金额（元）
        /// </summary>
        public decimal order_amount { get; set; }
    }
}
