/*
 * Sends a list of prize exchange records to the lottery service's batch exchange endpoint and
 * turns the reply code into an MInvokeResult. Each record is stamped with the configured shop ID
 * and one shared timestamp. InvokeService, inherited from LotteryServiceV3, then serializes,
 * encrypts and posts the whole list in a single request.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using JALVINO.Mall.Service.Util;
using JALVINO.Mall.Service.Model;
using JALVINO.Mall.Service.Model.BO;
using JALVINO.Mall.Service.Model.DB;
using JALVINO.Mall.Service.Model.Web;
using JALVINO.Mall.Service.Business;

namespace JALVINO.Mall.Service.Service
{
    public class BatchExchangePrizeService : LotteryServiceV3
    {
        private const string _url = "/marketing-campaign/lottery-record/offline/winning/record/batchExchangePrize";

        public override string UrlAddress
        {
            get
            {
                return _url;
            }
        }

        protected override MInvokeResult InnerInvoke(object argument)
        {
            var listInfo = (List<LExchangePrize>)argument;
            
            // The timestamp is read once, before the loop, so every record in the batch carries
            // the same value.
            var timestamp = UData.GetUnixTimestamp();
            foreach (var item in listInfo)
            {
                item.shopId = MSConfig.ShopId;
                item.timestamp = timestamp;
            }

            var response = InvokeService<ResponseBase>(listInfo);

            var result = new MInvokeResult();
            result.Code = response.code;
            // Only code 1000 sets Success. Code 2003 and every other code leave it false and
            // differ only in the message text, which appends the server's message on a new line
            // when there is one.
            if (response.code == 1000)
            {
                result.Success = true;
                result.Message = "操作成功";
            }
            else if (response.code == 2003)
            {
                result.Message = string.Format("部分奖品兑换失败，错误码：{0}", response.code);
                if (!string.IsNullOrEmpty(response.message))
                {
                    result.Message += string.Format("，消息：{0}{1}", Environment.NewLine, response.message);
                }
            }
            else
            {
                result.Message = string.Format("兑换失败，错误码：{0}", response.code);
                if (!string.IsNullOrEmpty(response.message))
                {
                    result.Message += string.Format("，消息：{0}{1}", Environment.NewLine, response.message);
                }
            }
            
            return result;
        }
    }
}
