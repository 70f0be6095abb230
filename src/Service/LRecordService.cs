/*
 * Queries one page of offline lottery records from the endpoint in _url. InnerInvoke writes the
 * configured shop id and the current Unix timestamp into the caller's request, sends it through
 * the inherited InvokeService, and wraps the reply in an MInvokeResult; on success each record
 * also gets a readable creation-time string.
 */
using JALVINO.Mall.Service.Model;
using JALVINO.Mall.Service.Model.Web;
using JALVINO.Mall.Service.Util;
using System;

namespace JALVINO.Mall.Service.Service
{
    public class LRecordService : LotteryServiceV3
    {
        private const string _url = "/marketing-campaign/lottery-record/offline/lottery/record/page";
        public override string UrlAddress
        {
            get { return _url; }
        }

        public LRecordService()
            : base()
        {
        }

        protected override void CreateObject()
        {
            _log = new ULog("servicelog", "query");
        }

        protected override MInvokeResult InnerInvoke(object argument)
        {
            // The argument must be an LRecordRequest, or this cast throws. The caller's request
            // object is changed in place, so shopId and timestamp stay set on it afterwards.
            LRecordRequest data = (LRecordRequest)argument;
            data.shopId = MSConfig.ShopId;
            data.timestamp = UData.GetUnixTimestamp();
            LRecordPageResponse response = InvokeService<LRecordPageResponse>(data);

            MInvokeResult result = new MInvokeResult();
            result.Code = response.code;
            // Only code 1000 counts as success. Any other code leaves Success unset and builds a
            // message that holds the code, with the server's message added on a new line when it
            // is non-empty.
            if (response.code == 1000)
            {
                if (response.records != null && response.records.Count > 0)
                {
                    foreach (LRecordIndex index in response.records)
                    {
                        index.CreatedTimeString = UData.GetDateTimeFromUnixTimestamp(index.createdTime);
                    }
                }
                result.Success = true;
                result.Result = response;
            }
            else
            {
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
