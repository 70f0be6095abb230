/*
 * Fetches the activity list for the configured shop from the lottery service and returns it in
 * MInvokeResult.Result when the reply code is 1000.
 */
using Newtonsoft.Json;
using JALVINO.Mall.Service.Util;
using JALVINO.Mall.Service.Model;
using JALVINO.Mall.Service.Model.BO;
using JALVINO.Mall.Service.Model.DB;
using JALVINO.Mall.Service.Model.Web;
using JALVINO.Mall.Service.Business;

namespace JALVINO.Mall.Service.Service
{
    /// <summary>
    /// 活动服务
    /// </summary>
    public class LActivityService : LotteryServiceV3
    {
        private const string _url = "/marketing-campaign/lottery-record/offline/lottery/record/getActivityList";
        /// <summary>
        /// Replaces the inherited log with an activity log. Because LotteryServiceV3.CreateObject
        /// is not called, the Enable assignment made there does not happen for this service.
        /// </summary>
        protected override void CreateObject()
        {
            _log = new ULog(new string[] { "servicelog", "activity" });
        }

        public override string UrlAddress
        {
            get
            {
                return _url;
            }
        }

        protected override MInvokeResult InnerInvoke(object argument)
        {
            var requestData = new RequestBase();
            requestData.shopId = MSConfig.ShopId;
            requestData.timestamp = UData.GetUnixTimestamp();
            //获得结果
            var callback = InvokeService<LActivityResponse>(requestData);
            // Message and Code are copied whatever the outcome; data is exposed only on code 1000.
            var result = new MInvokeResult();
            result.Message = callback.message;
            result.Code = callback.code;
            if (callback.code == 1000)
            {
                result.Success = true;
                result.Result = callback.data;
            }
            return result;
        }
    }
}
