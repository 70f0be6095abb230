using System.Collections.Generic;

namespace JALVINO.Mall.Service.Model.DB
{
    /// <summary>
    /// 抽奖活动（V2），由调用方提供
    /// </summary>
    public class LotteryDrawInfo
    {
        /// <summary>
        /// 活动ID
        /// </summary>
        public long id { get; set; }

        /// <summary>
        /// 1 按金额档次，否则按单品
        /// </summary>
        public string typeflag { get; set; }

        /// <summary>
        /// 单品抽奖的奖品ID
        /// </summary>
        public long award_id { get; set; }

        /// <summary>
        /// 单品抽奖的机会次数
        /// </summary>
        public int num { get; set; }

        /// <summary>
        /// 金额档次，按金额升序
        /// </summary>
        public List<DrawCondition> Conditions { get; set; }

        /// <summary>
        /// 参与单品抽奖的货品
        /// </summary>
        public List<LotteryDrawRefItem> RefItems { get; set; }
    }
}
