namespace JALVINO.Mall.Service.Model.DB
{
    /// <summary>
    /// One tier of a prize draw: award id, base amount to reach, and winner slots for the tier.
    /// </summary>
    public class DrawCondition
    {
        /// <summary>
        /// 奖品ID
        /// </summary>
        public long AwardId { get; set; }

        /// <summary>
        /// 基础配额
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// 档次名额
        /// </summary>
        public int Num { get; set; }
    }
}
