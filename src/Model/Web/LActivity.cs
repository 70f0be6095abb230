/*
 * Plain holder for an activity's id and display name.
 */
namespace JALVINO.Mall.Service.Model.Web
{
    /// <summary>
    /// 抽奖活动
    /// </summary>
    public class LActivity
    {
        public long id { get; set; }

        public string name { get; set; }
    }
}
