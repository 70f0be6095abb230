/*
 * Reads and writes the V3 pay-reward tables through the DBAccess it is given. The current campaign
 * is chosen by the _current subquery, and the reward_lose methods store, list and update chance
 * rows keyed by flow number and branch.
 */
using System.Collections.Generic;
using JALVINO.Mall.Service.Model.BO;
using JALVINO.Mall.Service.Model.DB;

namespace JALVINO.Mall.Service.Business
{
    /// <summary>
    /// 支付有礼（V3）的数据
    /// </summary>
    public class LotteryV3Biz
    {
        /// <summary>
        /// 当前时间所在的活动
        /// </summary>
        private const string _current = "select id from pay_reward where now() between begin_time and end_time order by id desc limit 1";

        private DBAccess _access;

        public LotteryV3Biz(DBAccess access)
        {
            _access = access;
        }

        /// <summary>
        /// 当前的活动及其奖品档次，没有时为 null
        /// </summary>
        public PayReward GetPayRewardInfo()
        {
            // now() is evaluated on the database server, so its clock decides the campaign; when
            // windows overlap, the highest id wins.
            var list = _access.Query<PayReward>("select condition_type, value from pay_reward where id = (" + _current + ")");
            if (list.Count == 0) return null;
            // With no order by, tiers come back in whatever order the database returns them.
            list[0].PrizeItems = _access.Query<PrizeItem>("select lottery_activity_id, order_amount, git_value from pay_reward_prize where pay_reward_id = (" + _current + ")");
            return list[0];
        }

        public void InsertRewardLoseData(List<RewardLose> list)
        {
            foreach (var r in list)
            {
                // Each row is its own insert, with no transaction around the loop.
                _access.Execute("insert into reward_lose (flow_no, card_id, openid, branch_no, upload_flag, lottery_activity_id, git_value, order_amount) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
                    r.flow_no, r.card_id, r.openid, r.branch_no, r.upload_flag, r.lottery_activity_id, r.git_value, r.order_amount);
            }
        }

        /// <summary>
        /// 门店尚未上传（无上传标记）的数据
        /// </summary>
        public List<RewardLose> GetRewardLoseData(string branchNo)
        {
            // coalesce makes NULL and an empty flag both count as not yet uploaded; any other flag
            // value excludes the row.
            return _access.Query<RewardLose>("select * from reward_lose where branch_no = @p0 and coalesce(upload_flag, '') = ''", branchNo);
        }

        /// <summary>
        /// 订单的销售明细，含类别和品牌
        /// </summary>
        public List<MItem> GetSaleItems(List<string> flowNos)
        {
            // The array is cast to object so params binds it as the single @p0 for any(); an empty
            // list yields no rows.
            return _access.Query<MItem>("select flow_no as flowno, item_no as itemno, cls_no as clsno, brand_no as brandno from sale_item where flow_no = any(@p0)", (object)flowNos.ToArray());
        }

        /// <summary>
        /// 按流水号写回上传标记、活动ID和次数
        /// </summary>
        public void UpdateRewardLoseData(List<RewardLose> list)
        {
            foreach (var r in list)
            {
                // Matching on flow_no alone updates every row with that flow number.
                _access.Execute("update reward_lose set upload_flag = @p0, lottery_activity_id = @p1, git_value = @p2 where flow_no = @p3",
                    r.upload_flag, r.lottery_activity_id, r.git_value, r.flow_no);
            }
        }
    }
}
