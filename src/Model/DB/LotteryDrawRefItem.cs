namespace JALVINO.Mall.Service.Model.DB
{
    /// <summary>
    /// 参与单品抽奖的货品
    /// </summary>
    public class LotteryDrawRefItem
    {
        /// <summary>
        /// 货号
        /// </summary>
        public string item_no { get; set; }
    }
}
