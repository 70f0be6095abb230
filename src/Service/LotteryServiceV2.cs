/*
 * Grants lottery chances for a paid order through a store endpoint that takes a DES-encrypted,
 * newline-separated payload. InnerInvoke picks the award and chance count from the settings that
 * OnInvokePrepared returns, either by paid-amount thresholds or by matching order items.
 * UploadString then encrypts the payload, posts it and parses the JSON reply. This class does not
 * override PrepareWorking, and the base version returns null, so the settings come only from an
 * InvokePrepared subscriber; without one, InnerInvoke returns null.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Security.Cryptography;
using Newtonsoft.Json;
using JALVINO.Mall.Service.Util;
using JALVINO.Mall.Service.Model;
using JALVINO.Mall.Service.Model.BO;
using JALVINO.Mall.Service.Model.DB;
using JALVINO.Mall.Service.Business;

namespace JALVINO.Mall.Service.Service
{
    public class LotteryServiceV2 : MServiceBase
    {
        #region 字段
        private const string _test_url = "http://test-store.example/OperAtion/T?operation=UpdateAwardVipNum";

        private const string _pro_url = "http://store.example/OperAtion/T?operation=UpdateAwardVipNum";

        #endregion

        #region 属性

        public override string UrlAddress
        {
            get
            {
                // In test mode the TestStoreUrl setting overrides the built-in test address;
                // production always uses the fixed address.
                if (MSConfig.IsTest)
                {
                    return MSConfig.Settings["TestStoreUrl"] ?? _test_url;
                }
                else
                {
                    return _pro_url;
                }
            }
        }
        #endregion

        #region 构造

        public LotteryServiceV2()
        {
            _log = new ULog(new string[] { "servicelog", "lottery2" });
        }
        #endregion

        #region 主方法

        protected override MInvokeResult InnerInvoke(object argument)
        {
            var order = (MOrder)argument;
            if (string.IsNullOrEmpty(order.OpenId)) return null;
            var openId = order.OpenId;
            var payAmt = order.PayAmt;
            var listItem = order.Items.Select(t => t.ItemNo).ToList();

            var prepareModel = OnInvokePrepared(null);
            if (prepareModel == null) return null;
            var info = (LotteryDrawInfo)prepareModel;

            //以下为次数抽奖、以及满次抽奖的参数
            long awardId = -1;
            int num = 0;
            // Threshold mode walks Conditions in list order and stops at the first Amount above
            // payAmt, keeping the last condition reached. With amounts 100, 200 and 300 and a
            // payAmt of 250, the award and count of the 200 condition are used.
            if (info.typeflag == "1")
            {
                if (info.Conditions.Count == 0) return null;
                for (int i = 0; i < info.Conditions.Count; i++)
                {
                    if (payAmt < info.Conditions[i].Amount) break;
                    awardId = info.Conditions[i].AwardId;
                    num = info.Conditions[i].Num;
                }
            }
            else //以下为单品抽奖的参数
            {
                if (info.RefItems == null || info.RefItems.Count == 0) return null;
                // Item mode: the first order item found in RefItems grants the activity-wide
                // award_id and num, so which item matched does not change the values.
                foreach (var item in listItem)
                {
                    if (info.RefItems.Exists(t => t.item_no == item))
                    {
                        awardId = info.award_id;
                        num = info.num;//此处为机会次数
                        break;
                    }
                }
            }

            // -1 means no threshold was reached or no item matched. Otherwise the payload is six
            // newline-joined fields: shop ID, an empty card type, open ID, activity ID, award ID
            // and count.
            if (awardId == -1) return null;

            //卡类型 A-积分卡的抽奖机会 空-会员卡的抽奖机会
            var data = string.Format("{0}\n{1}\n{2}\n{3}\n{4}\n{5}",
                MSConfig.ShopId, string.Empty, openId, info.id, awardId, num);
            //获得结果
            var response = UploadString(data);

            var result = new MInvokeResult();
            result.Code = response.ErrorNo;
            // A nonzero ErrorNo is a failure, and a null ErrorInfo becomes an empty message.
            if (response.ErrorNo != 0)
            {
                result.Message = response.ErrorInfo ?? string.Empty;
            }
            else
            {
                result.Success = true;
            }
            return result;
        }

        private ResponseData UploadString(string data)
        {
            using (var wc = new WebClient())
            {
                wc.Headers["Content-Type"] = "application/text";
                wc.Encoding = Encoding.UTF8;
                var requestData = Encrypt(data);
                var result = wc.UploadString(UrlAddress, "POST", requestData);
                return JsonConvert.DeserializeObject<ResponseData>(result);
            }
        }

        private string Encrypt(string data)
        {
            return Encrypt(data, "YOUR_DES_KEY");
        }
        //数据加密算法
        private string Encrypt(string Text, string sKey)
        {
            // Key and IV are both the first 8 characters of the MD5 hex digest of sKey, taken as
            // ASCII bytes, which matches DES's 8-byte key and block size. Text is read with
            // Encoding.Default, the system code page. The ciphertext comes back as uppercase hex,
            // two characters per byte; with the default PKCS7 padding, a 10-byte input becomes 16
            // bytes, or 32 hex characters.
            var des = new DESCryptoServiceProvider();
            var inputByteArray = Encoding.Default.GetBytes(Text);

            des.Key = ASCIIEncoding.ASCII.GetBytes(FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
            des.IV = ASCIIEncoding.ASCII.GetBytes(FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
            var ms = new MemoryStream();
            var cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            cs.FlushFinalBlock();
            var output = new StringBuilder();
            foreach (var b in ms.ToArray())
            {
                output.AppendFormat("{0:X2}", b);
            }
            return output.ToString();
        }

        private class ResponseData
        {
            public int ErrorNo { get; set; }

            public string ErrorInfo { get; set; }

            public string Data { get; set; }
        }
        #endregion
    }
}
