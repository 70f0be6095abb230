using System;
using System.Linq;
using System.Threading;
using Xunit;
using JALVINO.Mall.Service.Service;

namespace JALVINO.Mall.Service.Tests
{
    /// <summary>
    /// What earlier tests left in the shared V3 cache goes up first: the tests wait on the rows' flags.
    /// </summary>
    public class LotteryUploadTimerTests : IDisposable
    {
        private readonly LotteryUploadTimer _timer;

        public LotteryUploadTimerTests()
        {
            TestDb.Reset();
            TestStub.Use();
            TestDb.SetCampaign(2, "[{\"no\":\"I9\"}]");
            _timer = new LotteryUploadTimer { Interval = 1000 };
        }

        public void Dispose()
        {
            // No pass is scheduled after an infinite interval; a started one may still finish.
            _timer.Interval = Timeout.Infinite;
            Thread.Sleep(1500);
        }

        private static void AddLost(string flowNo, long activityId, string itemNo)
        {
            TestDb.Execute("insert into reward_lose values (@p0, 'card', 'open', 'B01', null, @p1, 2, 250)", flowNo, activityId);
            if (itemNo != null) TestDb.Execute("insert into sale_item values (@p0, @p1, 'C1', 'B1')", flowNo, itemNo);
        }

        private static string Flag(string flowNo)
        {
            return TestDb.LostRows().Single(r => r.flow_no == flowNo).upload_flag;
        }

        private static bool WaitFor(Func<bool> done)
        {
            for (var until = DateTime.Now.AddSeconds(40); DateTime.Now < until; Thread.Sleep(50))
            {
                if (done()) return true;
            }
            return false;
        }

        [Fact]
        public void Start_SendsLostRowsAndFlagsThem()
        {
            AddLost("T1", 201, null);
            AddLost("T2", 0, "I9");
            AddLost("T3", 0, "I8");

            _timer.Start();

            Assert.True(WaitFor(() => TestDb.LostRows().All(r => r.upload_flag != null)));
            var rows = TestDb.LostRows();
            Assert.Equal(new[] { "1", "1", "3" }, rows.Select(r => r.upload_flag));
            Assert.Equal(203, rows[1].lottery_activity_id);
            Assert.Equal(5, rows[1].git_value);
            Assert.Contains(TestStub.Server.LotteryRecords, r => (string)r["orderNo"] == "T1" && (int)r["addTimes"] == 2);
            Assert.Contains(TestStub.Server.LotteryRecords, r => (string)r["orderNo"] == "T2");
        }

        [Fact]
        public void Start_FlagRules()
        {
            // Only one order, and it fails the campaign check: "3" is still written.
            AddLost("U1", 0, "I8");
            _timer.Start();
            Assert.True(WaitFor(() => Flag("U1") == "3"));

            // An activity the server does not know: refused, "2".
            AddLost("U2", 204, null);
            Assert.True(WaitFor(() => Flag("U2") == "2"));

            // 501 entries go up as 500, then 1 in the next pass.
            TestDb.Execute("insert into reward_lose (flow_no, branch_no, lottery_activity_id, git_value) select 'M' || g, 'B01', 201, 1 from generate_series(1, 501) g");
            var seen500 = false;
            Assert.True(WaitFor(() =>
            {
                var sent = TestDb.LostRows().Count(r => r.flow_no.StartsWith("M") && r.upload_flag == "1");
                seen500 |= sent == 500;
                return sent == 501;
            }));
            Assert.True(seen500);
        }
    }
}
