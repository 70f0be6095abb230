/*
 * Checks LotteryServiceV2 against the local API server from TestStub, handing it the campaign
 * through the InvokePrepared event. Each test calls Invoke with a TestDb.Order and reads back the
 * chance count the server holds for the order's openid and award.
 */
using System.Collections.Generic;
using Xunit;
using JALVINO.Mall.Service.Model.DB;
using JALVINO.Mall.Service.Service;

namespace JALVINO.Mall.Service.Tests
{
    public class LotteryServiceV2Tests
    {
        private static LotteryServiceV2 Service(LotteryDrawInfo info)
        {
            TestStub.Use();
            var service = new LotteryServiceV2();
            // The handler ignores its argument, so every Invoke sees this same draw info.
            service.InvokePrepared += argument => info;
            return service;
        }

        [Fact]
        public void Invoke_AmountTiers_AddsChancesOfHighestTierReached()
        {
            var tiers = new List<DrawCondition>
            {
                new DrawCondition { AwardId = 71, Amount = 100m, Num = 1 },
                new DrawCondition { AwardId = 72, Amount = 300m, Num = 3 },
            };
            var service = Service(new LotteryDrawInfo { id = 7, typeflag = "1", Conditions = tiers });

            Assert.True(service.Invoke(TestDb.Order("V1", 350m)).Success);
            Assert.True(service.Invoke(TestDb.Order("V1", 350m)).Success);
            // 350 passes both tiers. The 300 tier's 3 chances go to award 72 on each call, so two
            // calls make 6.
            Assert.Equal(6, TestStub.Server.Chances("open-V1", 72));

            // 50 is below the lowest tier, so Invoke returns null instead of a result.
            Assert.Null(service.Invoke(TestDb.Order("V2", 50m)));
            Assert.Equal(0, TestStub.Server.Chances("open-V2", 71));
        }

        [Fact]
        public void Invoke_SingleItem_AddsChancesForListedItem()
        {
            var items = new List<LotteryDrawRefItem> { new LotteryDrawRefItem { item_no = "I1" } };
            var service = Service(new LotteryDrawInfo { id = 8, typeflag = "2", award_id = 81, num = 2, RefItems = items });

            Assert.True(service.Invoke(TestDb.Order("V3", 1m)).Success);
            Assert.Equal(2, TestStub.Server.Chances("open-V3", 81));
        }
    }
}
