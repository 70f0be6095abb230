/*
 * Grants addTimes chances for one order; lotteryActivityId is held as text, unlike the long
 * activity ids of LActivity and PrizeItem.
 */
namespace JALVINO.Mall.Service.Model.Web
{
    /// <summary>
    /// 一笔订单赠送的抽奖次数
    /// </summary>
    public class LotteryTime
    {
        public string orderNo { get; set; }

        public string cardId { get; set; }

        public string openid { get; set; }

        public string shopId { get; set; }

        public string lotteryActivityId { get; set; }

        /// <summary>
        /// 赠送次数
        /// </summary>
        public int addTimes { get; set; }
    }
}
