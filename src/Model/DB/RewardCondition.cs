/*
 * Plain data holder: one condition code, with no behavior of its own.
 */
namespace JALVINO.Mall.Service.Model.DB
{
    /// <summary>
    /// 活动条件：货号、类别或品牌编码
    /// </summary>
    public class RewardCondition
    {
        public string no { get; set; }
    }
}
