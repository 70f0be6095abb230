/*
 * Tests the paging, activity and redemption services. The constructor empties the tables and
 * points both API addresses at the local server. The winning records and activities asserted here
 * are not written by these tests, so they come from data already in place. Results are read
 * through Success, Code, Message and a Result cast to the page type.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using JALVINO.Mall.Service.Model;
using JALVINO.Mall.Service.Model.Web;
using JALVINO.Mall.Service.Service;

namespace JALVINO.Mall.Service.Tests
{
    public class QueryServiceTests
    {
        public QueryServiceTests()
        {
            TestDb.Reset();
            TestStub.Use();
        }

        private static WinningRecordPageResponse WinningPage(int pageNo, int pageSize)
        {
            var result = new LWinningRecordService().Invoke(new WinningRecordRequest { pageNo = pageNo, pageSize = pageSize });
            Assert.True(result.Success);
            return (WinningRecordPageResponse)result.Result;
        }

        [Fact]
        public void LRecordService_PagesNewestFirst()
        {
            TestDb.SetCampaign(1, null);
            // 150 reaches only tier 201. The server then records P1, which the list shows first.
            new LotteryServiceV3().Invoke(TestDb.Order("P1", 150m));

            var result = new LRecordService().Invoke(new LRecordRequest { pageNo = 1, pageSize = 10 });

            Assert.True(result.Success);
            var newest = ((LRecordPageResponse)result.Result).records[0];
            Assert.Equal("P1", newest.orderNo);
            Assert.NotEmpty(newest.CreatedTimeString);
        }

        [Fact]
        public void LWinningRecordService_PagesNewestFirst()
        {
            var first = WinningPage(1, 2).records;
            // Page 1 of size 2 holds ids 2 then 1. Page 2 holds only id 3, the oldest and already
            // cashed, so there are three records in all.
            Assert.Equal(new long[] { 2, 1 }, first.Select(r => r.id));
            Assert.NotEmpty(first[0].CreatedTimeString);

            var cashed = Assert.Single(WinningPage(2, 2).records);
            Assert.Equal(3, cashed.id);
            Assert.NotEmpty(cashed.CashTimeString);
        }

        [Fact]
        public void LActivityService_ListsActivities()
        {
            var result = new LActivityService().Invoke(null);

            Assert.True(result.Success);
            // Activities come back in id order, 201 to 203.
            Assert.Equal(new long[] { 201, 202, 203 }, ((List<LActivity>)result.Result).Select(a => a.id));
        }

        [Fact]
        public void BatchExchangePrize_RedeemsOnce()
        {
            var prizes = new List<LExchangePrize> { new LExchangePrize { id = 1 } };

            var result = new BatchExchangePrizeService().Invoke(prizes);
            Assert.True(result.Success);
            Assert.Equal(1000, result.Code);
            Assert.Equal("操作成功", result.Message);

            // Redeeming the same record again fails with 2003, and the message ends by listing the
            // ids left unredeemed, here 1.
            var again = new BatchExchangePrizeService().Invoke(prizes);
            Assert.False(again.Success);
            Assert.Equal(2003, again.Code);
            Assert.StartsWith("部分奖品兑换失败，错误码：2003", again.Message);
            Assert.EndsWith("以下中奖记录未能兑换：1", again.Message);

            // The first redemption set a cash time on record 1.
            Assert.NotEmpty(WinningPage(1, 10).records.Single(r => r.id == 1).CashTimeString);
        }

        [Fact]
        public void Query_WrongKeyWithoutDatabase_Fails()
        {
            var key = MSConfig.PrivateKey;
            var server = MSConfig.Settings["DBServer"];
            // With a wrong key and no database server to reload it from, the query fails with code
            // 1001. The finally block puts both static values back for the tests that follow.
            MSConfig.PrivateKey = "wrongwrongwrong!";
            MSConfig.Settings["DBServer"] = null;
            try
            {
                var result = new LRecordService().Invoke(new LRecordRequest { pageNo = 1, pageSize = 10 });

                Assert.False(result.Success);
                Assert.StartsWith("查询失败，错误码：1001", result.Message);
            }
            finally
            {
                MSConfig.PrivateKey = key;
                MSConfig.Settings["DBServer"] = server;
            }
        }
    }
}
