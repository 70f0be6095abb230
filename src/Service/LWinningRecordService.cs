/*
 * Queries one page of offline winning records, following the same stamp-send-wrap steps as the
 * lottery-record query but with its own endpoint, request and response types. The shop id and a
 * Unix timestamp are written into the caller's WinningRecordRequest before InvokeService sends it,
 * and the reply is returned inside an MInvokeResult.
 */
using JALVINO.Mall.Service.Model;
using JALVINO.Mall.Service.Model.Web;
using JALVINO.Mall.Service.Util;
using System;

namespace JALVINO.Mall.Service.Service
{
    public class LWinningRecordService : LotteryServiceV3
    {
        private const string _url = "/marketing-campaign/lottery-record/offline/winning/record/page";
        public override string UrlAddress
        {
            get { return _url; }
        }

        public LWinningRecordService()
            : base()
        {
        }

        protected override void CreateObject()
        {
            _log = new ULog("servicelog", "query");
        }

        protected override MInvokeResult InnerInvoke(object argument)
        {
            WinningRecordRequest data = (WinningRecordRequest)argument;
            data.shopId = MSConfig.ShopId;
            data.timestamp = UData.GetUnixTimestamp();
            WinningRecordPageResponse response = InvokeService<WinningRecordPageResponse>(data);

            MInvokeResult result = new MInvokeResult();
            result.Code = response.code;
            // Only code 1000 counts as success. In that case each record, if there are any, has
            // both its cash time and its creation time converted from Unix timestamps to strings,
            // and the whole response becomes Result.
            if (response.code == 1000)
            {
                if (response.records != null && response.records.Count > 0)
                {
                    foreach (LWinningRecordIndex index in response.records)
                    {
                        index.CashTimeString = UData.GetDateTimeFromUnixTimestamp(index.cashTime);
                        index.CreatedTimeString = UData.GetDateTimeFromUnixTimestamp(index.createdTime);
                    }
                }
                result.Success = true;
                result.Result = response;
            }
            else
            {
                // The failure text carries the numeric code, and the server's message follows on
                // its own line only when it is non-empty. Result stays unset in this case.
                result.Message = string.Format("查询失败，错误码：{0}", result.Code);
                if (!string.IsNullOrEmpty(response.message))
                {
                    result.Message += string.Format("，消息：{0}{1}", Environment.NewLine, response.message);
                }
            }
            return result;
        }
    }
}
