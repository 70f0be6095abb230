using System.Collections.Generic;
using System.IO;
using Xunit;
using JALVINO.Mall.Service.Business;
using JALVINO.Mall.Service.Model;
using JALVINO.Mall.Service.Model.BO;
using JALVINO.Mall.Service.Model.DB;

// The services share static state (MSConfig, the V3 cache): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JALVINO.Mall.Service.Tests
{
    /// <summary>
    /// Points the library at the tests' PostgreSQL database (made by test.sh) and fills it.
    /// </summary>
    public static class TestDb
    {
        static TestDb()
        {
            MSConfig.Settings["DBServer"] = "127.0.0.1";
            MSConfig.Settings["DBName"] = "mallservice_test";
            MSConfig.Settings["DBUser"] = "mallservice";
            MSConfig.Settings["DBPassword"] = "mallservice";
            MSConfig.IsTest = true;
            MSConfig.ShopId = "S001";
            MSConfig.BranchNo = "B01";
            MSConfig.PrivateKey = "0123456789abcdef";
            MSConfig.IV = "fedcba9876543210";
            Execute(File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(TestDb).Assembly.Location), "schema.sql")));
        }

        /// <summary>
        /// Empties the tables and stores the shop's key and IV as system parameters.
        /// </summary>
        public static void Reset()
        {
            Execute("truncate system_param, pay_reward, pay_reward_prize, reward_lose, sale_item");
            Execute("insert into system_param values ('ShopId', @p0), ('PrivateKey', @p1), ('IV', @p2)", MSConfig.ShopId, MSConfig.PrivateKey, MSConfig.IV);
        }

        /// <summary>
        /// The running campaign; tiers: 201 at 100.00 x1, 202 at 200.00 x2, 203 at 200.00 x5, 204 at 500.00 x9.
        /// </summary>
        public static void SetCampaign(int conditionType, string value)
        {
            Execute("delete from pay_reward_prize; delete from pay_reward");
            Execute("insert into pay_reward values (1, @p0, @p1, now() - interval '1 day', now() + interval '1 day')", conditionType, value);
            Execute("insert into pay_reward_prize values (1, 201, 10000, 1), (1, 202, 20000, 2), (1, 203, 20000, 5), (1, 204, 50000, 9)");
        }

        public static MOrder Order(string flowNo, decimal payAmt)
        {
            var item = new MItem { FlowNo = flowNo, ItemNo = "I1", ClsNo = "C1", BrandNo = "B1" };
            return new MOrder { FlowNo = flowNo, CardId = "card-" + flowNo, OpenId = "open-" + flowNo, PayAmt = payAmt, Items = new List<MItem> { item } };
        }

        public static List<RewardLose> LostRows()
        {
            using (var db = new DBAccess())
            {
                return db.Query<RewardLose>("select * from reward_lose order by flow_no");
            }
        }

        public static void Execute(string sql, params object[] values)
        {
            using (var db = new DBAccess())
            {
                db.Execute(sql, values);
            }
        }
    }
}
