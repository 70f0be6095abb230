namespace JALVINO.Mall.Service.Model.BO
{
    /// <summary>
    /// 订单的一行销售明细
    /// </summary>
    public class MItem
    {
        /// <summary>
        /// 流水号
        /// </summary>
        public string FlowNo { get; set; }

        /// <summary>
        /// 货号
        /// </summary>
        public string ItemNo { get; set; }

        /// <summary>
        /// 类别编码
        /// </summary>
        public string ClsNo { get; set; }

        /// <summary>
        /// 品牌编码
        /// </summary>
        public string BrandNo { get; set; }
    }
}
