/*
 * Runs LotteryServiceV3 against the test database and either the local server or an address that
 * refuses every post. When the post fails, the order's chances are stored as a reward_lose row.
 * The rule tests lean on this, reading the stored activity id to see which tier was picked. When
 * the server takes the order nothing is stored, and sending the same order again is refused. The
 * constructor empties the tables before each test and stores the current key and IV as system
 * parameters.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using JALVINO.Mall.Service.Model;
using JALVINO.Mall.Service.Service;
using JALVINO.Mall.Service.Util;

namespace JALVINO.Mall.Service.Tests
{
    public class LotteryServiceV3Tests
    {
        public LotteryServiceV3Tests()
        {
            TestDb.Reset();
        }

        /// <summary>
        /// MSConfig.Settings is static, so tests that need the server call TestStub.Use to point it
        /// back.
        /// </summary>
        private static void Unreachable()
        {
            // A closed port of this machine: every post fails, so the chances are kept as lost.
            MSConfig.Settings["TestApiBase"] = "http://127.0.0.1:1";
        }

        [Fact]
        public void Invoke_ApiUnreachable_StoresLostRow()
        {
            Unreachable();
            TestDb.SetCampaign(1, null);

            var result = new LotteryServiceV3().Invoke(TestDb.Order("F1", 150m));

            Assert.False(result.Success);
            var row = Assert.Single(TestDb.LostRows());
            Assert.Equal("F1", row.flow_no);
            Assert.Equal("card-F1", row.card_id);
            Assert.Equal("open-F1", row.openid);
            Assert.Equal("B01", row.branch_no);
            // The campaign's tiers start at 100.00 for 201 and 200.00 for 202 and 203, so 150
            // reaches only 201, with 1 chance.
            Assert.Equal(201, row.lottery_activity_id);
            Assert.Equal(1, row.git_value);
            Assert.Equal(150m, row.order_amount);
            // The flag stays null until LotteryUploadTimer sends the row.
            Assert.Null(row.upload_flag);
        }

        [Fact]
        public void Invoke_ServerTakesChances_SameOrderAgainRefused()
        {
            TestStub.Use();
            TestDb.SetCampaign(1, null);

            Assert.True(new LotteryServiceV3().Invoke(TestDb.Order("A1", 250m)).Success);
            // 250 reaches 100 and both 200 tiers, and the 5-chance tier 203 is the one sent, as
            // addTimes shows.
            Assert.Contains(TestStub.Server.LotteryRecords, r => (string)r["orderNo"] == "A1" && (int)r["addTimes"] == 5);

            Assert.False(new LotteryServiceV3().Invoke(TestDb.Order("A1", 250m)).Success);
            // The refusal is not kept as a lost row.
            Assert.Empty(TestDb.LostRows());
        }

        [Fact]
        public void Invoke_WrongKey_ReloadsFromSystemParamAndRetries()
        {
            TestStub.Use();
            TestDb.SetCampaign(1, null);
            // Reset stored the right key in system_param before it is spoiled here, and the assert
            // below shows Invoke put it back.
            var key = MSConfig.PrivateKey;
            MSConfig.PrivateKey = "wrongwrongwrong!";

            Assert.True(new LotteryServiceV3().Invoke(TestDb.Order("K1", 150m)).Success);
            Assert.Equal(key, MSConfig.PrivateKey);
            Assert.Contains(TestStub.Server.LotteryRecords, r => (string)r["orderNo"] == "K1");
        }

        [Fact]
        public void Invoke_ConditionRules_PickTierOrNothing()
        {
            Unreachable();
            // condition type, its JSON (a class or brand code covers the codes it begins), amount paid, the activity stored (0: nothing stored)
            var cases = new object[][]
            {
                new object[] { 1, null, 250m, 203L },
                new object[] { 1, null, 99.99m, 0L },
                new object[] { 2, "[{\"no\":\"i1\"}]", 600m, 204L },
                new object[] { 2, "[{\"no\":\"I2\"}]", 600m, 0L },
                new object[] { 2, null, 600m, 0L },
                new object[] { 3, "[{\"no\":\"C1\"}]", 100m, 201L },
                new object[] { 3, "[{\"no\":\"C2\"}]", 100m, 0L },
                new object[] { 3, "[{\"no\":\"C\"}]", 100m, 201L },
                new object[] { 4, "[{\"no\":\"B1\"}]", 200m, 203L },
                new object[] { 4, "[{\"no\":\"B2\"}]", 200m, 0L },
                new object[] { 4, "[{\"no\":\"B\"}]", 200m, 203L },
            };
            for (int i = 0; i < cases.Length; i++)
            {
                // The order's item is I1 in class C1 and brand B1. So "i1" still matches I1, "C"
                // and "B" match as prefixes, a null list matches nothing, and 600 reaches 204's
                // 500.00.
                TestDb.SetCampaign((int)cases[i][0], (string)cases[i][1]);
                new LotteryServiceV3().Invoke(TestDb.Order("R" + i, (decimal)cases[i][2]));

                // Rows build up across cases, so each is found by its own flow number, and no row
                // counts as 0.
                var row = TestDb.LostRows().FirstOrDefault(r => r.flow_no == "R" + i);
                Assert.True((long)cases[i][3] == (row == null ? 0 : row.lottery_activity_id), "case " + i);
            }
        }

        [Fact]
        public void Invoke_WritesDatedLog_ErrorWrittenWhenLoggingOff()
        {
            Unreachable();
            TestDb.SetCampaign(1, null);
            new LotteryServiceV3().Invoke(TestDb.Order("LOG1", 150m));

            var folder = Path.Combine(Path.GetDirectoryName(typeof(ULog).Assembly.Location), "servicelog");
            var date = DateTime.Now.ToString("yyyy-MM-dd");
            var log = File.ReadAllText(Path.Combine(folder, "lottery3", "log(" + date + ").txt"));
            Assert.Contains("LotteryServiceV3", log);
            Assert.Contains("LOG1", log);

            var errorLog = new ULog("servicelog", "errortest");
            // Both messages are found, so the inner exception is written too.
            errorLog.Error(new InvalidOperationException("outer", new Exception("inner")));
            var error = File.ReadAllText(Path.Combine(folder, "errortest", "error(" + date + ").txt"));
            Assert.Contains("outer", error);
            Assert.Contains("inner", error);

            // A logger made with no folder writes beside the dll.
            new ULog().Error(new Exception("no folder"));
            // The folder's parent is the dll's own directory.
            Assert.Contains("no folder", File.ReadAllText(Path.Combine(Path.GetDirectoryName(folder), "error(" + date + ").txt")));
        }
    }
}
