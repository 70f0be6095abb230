/*
 * Base client for the lottery marketing API and the payment-reward flow built on it. InvokeService
 * turns any request object into JSON and AES-encrypts it inside an envelope with shop ID and
 * timestamp. It posts this to the test or production base plus the subclass's UrlAddress, and
 * retries once after reloading parameters on code 1001. InnerInvoke loads the pay-reward settings,
 * lets GetPostData choose a chance grant for the order and sends it. It then hands the grants that
 * InvokeWithFailure leaves in the list to OnInvokeCompleted, which by default stores them as
 * RewardLose rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Web;
using Newtonsoft.Json;
using JALVINO.Mall.Service.Util;
using JALVINO.Mall.Service.Model;
using JALVINO.Mall.Service.Model.BO;
using JALVINO.Mall.Service.Model.DB;
using JALVINO.Mall.Service.Model.Web;
using JALVINO.Mall.Service.Business;
using System.Security.Cryptography;

namespace JALVINO.Mall.Service.Service
{
    public class LotteryServiceV3 : MServiceBase
    {
        #region 字段

        protected const string _test_base = "https://test-api.example";

        protected const string _pro_base = "https://api.example";

        /// <summary>
        /// Static, so one list is shared by every instance and subclass. InnerInvoke locks on it so
        /// that only one pay-reward call runs at a time, and appends the grants left after each
        /// call.
        /// </summary>
        protected static List<LotteryTime> _cacheList = new List<LotteryTime>();

        private const string _url = "/marketing-campaign/lottery/offline/lottery/payreward/addLotteryTime";

        #endregion

        #region 属性

        public override string UrlAddress
        {
            get
            {
                return _url;
            }
        }

        #endregion

        #region 构造

        public LotteryServiceV3()
        {
            
        }

        /// <summary>
        /// Runs from the MServiceBase constructor and replaces the default log. Subclasses that
        /// override this method without calling it skip the Enable assignment.
        /// </summary>
        protected override void CreateObject()
        {
            _log = new ULog(new string[] { "servicelog", "lottery3" });
            _log.Enable = true;
        }
        #endregion

        #region 主方法

        protected override MInvokeResult InnerInvoke(object argument)
        {
            lock (_cacheList)
            {
                // The PayReward comes from an InvokePrepared subscriber or, by default, from
                // PrepareWorking's database lookup. A null result stops the call before anything
                // is sent.
                var prepareModel = OnInvokePrepared(null);
                if (prepareModel == null) return null;
                var order = (MOrder)argument;
                var prInfo = (PayReward)prepareModel;
                // The value field holds the condition list as JSON; when value is empty,
                // Conditions is left as loaded.
                if (!string.IsNullOrEmpty(prInfo.value))
                {
                    prInfo.Conditions = JsonConvert.DeserializeObject<List<RewardCondition>>(prInfo.value);
                }

                //查看参数与奖品是否匹配，匹配则返回奖品数据
                var postData = GetPostData(prInfo, order);
                if (postData == null) return null;

                //参数
                var requestData = new List<LotteryTime>();
                requestData.Add(postData);

                // InvokeWithFailure removes entries from requestData in place, so whatever remains
                // afterwards is what gets cached and recorded.
                var result = InvokeWithFailure(requestData);

                // The list is emptied by code 1000, by 2002, or by a 2001 reply listing this
                // order; in those cases caching and recording are skipped.
                if (requestData.Count == 0) return result;
                _cacheList.AddRange(requestData);
                var loseList = new List<RewardLose>();
                foreach (var callback in requestData)
                {
                    var loseInfo = new RewardLose();
                    loseInfo.flow_no = callback.orderNo;
                    loseInfo.card_id = callback.cardId;
                    loseInfo.openid = callback.openid;
                    loseInfo.branch_no = MSConfig.BranchNo;
                    loseInfo.lottery_activity_id = UData.TryParseLong(callback.lotteryActivityId);
                    loseInfo.git_value = callback.addTimes;
                    loseInfo.order_amount = order.PayAmt;
                    loseList.Add(loseInfo);
                }
                OnInvokeCompleted(loseList);
                return result;
            }

        }

        /// <summary>
        /// Returns the grant for an order, or null. condition_type 1 accepts any order. Type 2
        /// needs an item whose ItemNo equals a condition's no, while types 3 and 4 need an item
        /// whose ClsNo or BrandNo starts with one, all ignoring case. Any other type, or empty
        /// Conditions for types 2 to 4, yields null.
        /// </summary>
        protected LotteryTime GetPostData(PayReward info, MOrder order)
        {
            bool flag = false;
            switch (info.condition_type)
            {
                //消费满M元
                case 1:
                    flag = true;
                    break;
                //指定货品 件数
                case 2:
                    if (info.Conditions == null || info.Conditions.Count == 0) return null;
                    foreach (var item in order.Items)
                    {
                        if (info.Conditions.Exists(c => c.no.Equals(item.ItemNo, StringComparison.CurrentCultureIgnoreCase)))
                        {
                            flag = true;
                            break;
                        }
                    }
                    break;
                //指定类别且指定件数
                case 3:
                    if (info.Conditions == null || info.Conditions.Count == 0) return null;
                    foreach (var item in order.Items)
                    {
                        if (info.Conditions.Exists(c => item.ClsNo.StartsWith(c.no, StringComparison.CurrentCultureIgnoreCase)))
                        {
                            flag = true;
                            break;
                        }
                    }
                    break;
                //指定品牌且指定金额
                case 4:
                    if (info.Conditions == null || info.Conditions.Count == 0) return null;
                    foreach (var item in order.Items)
                    {
                        if (info.Conditions.Exists(c => item.BrandNo.StartsWith(c.no, StringComparison.CurrentCultureIgnoreCase)))
                        {
                            flag = true;
                            break;
                        }
                    }
                    break;
            }

            if (!flag) return null;

            // The paid amount is compared in cents, truncated: 88.999 becomes 8899.
            var payAmt = (int)(order.PayAmt * 100);
            PrizeItem prize = null;
            // Picks the tier with the highest order_amount not above payAmt, breaks ties by the
            // larger git_value and keeps the earlier tier on a full tie. With tiers 5000/1,
            // 10000/2 and 10000/3, a payAmt of 12000 picks 10000/3 and 8000 picks 5000/1. Below
            // 5000 no tier qualifies and null is returned.
            foreach (var item in info.PrizeItems)
            {
                if (payAmt >= item.order_amount)
                {
                    if (prize == null)
                    {
                        prize = item;
                    }
                    else
                    {
                        //判断金额是否较大
                        if (item.order_amount > prize.order_amount)
                        {
                            prize = item;
                        }
                        else if (item.order_amount == prize.order_amount)
                        {
                            //判断次数是否较大
                            if (item.git_value > prize.git_value)
                            {
                                prize = item;
                            }
                        }
                    }
                }
            }
            if (prize == null) return null;
            return new LotteryTime
            {
                orderNo = order.FlowNo,
                cardId = order.CardId,
                openid = order.OpenId,
                shopId = MSConfig.ShopId,
                lotteryActivityId = prize.lottery_activity_id.ToString(),
                addTimes = prize.git_value
            };
        }

        /// <summary>
        /// Interprets the reply by changing listData in place. Code 1000 clears it and sets
        /// Success, 2001 removes the entries whose orderNo appears in response.data, and 2002
        /// clears it without setting Success. Any other code leaves the list whole, so InnerInvoke
        /// records every grant.
        /// </summary>
        private MInvokeResult InvokeWithFailure(List<LotteryTime> listData)
        {
            var response = InvokeService<AddLotteryTimeResponse>(listData);
            var result = new MInvokeResult();
            result.Message = response.message;
            switch (response.code)
            {
                //成功
                case 1000:
                    listData.Clear();
                    result.Success = true;
                    break;
                //失败名单
                case 2001:
                    listData.RemoveAll(d => response.data.Contains(d.orderNo));
                    break;

                case 2002:
                    listData.Clear();
                    break;
            }
            return result;
        }

        /// <summary>
        /// 调用服务
        /// </summary>
        /// <typeparam name="T">结果类型</typeparam>
        /// <param name="value">参数</param>
        /// <returns></returns>
        protected T InvokeService<T>(object value) where T : ResponseBase, new()
        {
            // The TestApiBase setting can override the test base. UrlAddress is virtual, so each
            // subclass posts to its own path under the same base.
            var url = string.Empty;
            if (MSConfig.IsTest)
            {
                url = string.Format("{0}{1}", MSConfig.Settings["TestApiBase"] ?? _test_base, UrlAddress);
            }
            else
            {
                url = string.Format("{0}{1}", _pro_base, UrlAddress);
            }

            //组织请求数据
            var requestData = new RequestData();
            requestData.shopId = MSConfig.ShopId;
            requestData.timestamp = UData.GetUnixTimestamp().ToString();
            // The plain JSON is logged before encryption, followed by the encrypted envelope and
            // the raw reply.
            try
            {
                requestData.data = JsonConvert.SerializeObject(value);
                _log.AppendDTLine("data=>{0}{1}", Environment.NewLine, requestData.data);
                requestData.data = EncodeAES(requestData.data, MSConfig.PrivateKey, MSConfig.IV);

                var request = JsonConvert.SerializeObject(requestData);
                _log.AppendDTLine("request=>{0}{1}", Environment.NewLine, request);

                var content = PostData(request, url);
                _log.AppendDTLine("return=>{0}{1}", Environment.NewLine, content);

                // On code 1001, if the parameters reload, the request is rebuilt with a fresh
                // timestamp, re-encrypted with MSConfig.PrivateKey and MSConfig.IV read again, and
                // sent once more. The second reply is returned whatever its code, so there is at
                // most one retry.
                var result = JsonConvert.DeserializeObject<T>(content);
                //如果获取token失败，则重新获取
                if (result.code == 1001 && ReloadServiceParam())
                {
                    requestData.timestamp = UData.GetUnixTimestamp().ToString();
                    requestData.data = JsonConvert.SerializeObject(value);
                    _log.AppendDTLine("data=>{0}{1}", Environment.NewLine, requestData.data);
                    requestData.data = EncodeAES(requestData.data, MSConfig.PrivateKey, MSConfig.IV);

                    request = JsonConvert.SerializeObject(requestData);
                    _log.AppendDTLine("request=>{0}{1}", Environment.NewLine, request);

                    var content2 = PostData(request, url);
                    _log.AppendDTLine("return=>{0}{1}", Environment.NewLine, content2);

                    return JsonConvert.DeserializeObject<T>(content2);
                }
                return result;
            }
            catch (Exception exError)
            {
                // Serialization, encryption, network and parse failures all land here and come
                // back as a new T carrying the exception message instead of being thrown.
                _log.AppendDTLine(exError.Message);
                var result = new T();
                result.message = exError.Message;
                return result;
            }
        }

        private string PostData(string data, string address)
        {
            using (var wc = new WebClient())
            {
                wc.Headers["Content-Type"] = "application/json";
                wc.Encoding = Encoding.UTF8;
                return wc.UploadString(address, "POST", data);
            }
        }
        #endregion

        /// <summary>
        /// AES in CBC mode with PKCS7 padding, returned as Base64. Key and IV are the UTF-8 bytes
        /// of the strings. Assigning Key resets the key size, so the key must be 16, 24 or 32 bytes
        /// and the IV 16 bytes, or the assignment throws.
        /// </summary>
        private string EncodeAES(string text, string key, string iv)
        {
            RijndaelManaged rijndaelCipher = new RijndaelManaged();
            rijndaelCipher.Mode = CipherMode.CBC;
            rijndaelCipher.Padding = PaddingMode.PKCS7;
            rijndaelCipher.KeySize = 128;
            rijndaelCipher.BlockSize = 128;
            byte[] privateKeyBytes = Encoding.UTF8.GetBytes(key);
            rijndaelCipher.Key = privateKeyBytes;
            rijndaelCipher.IV = Encoding.UTF8.GetBytes(iv);
            ICryptoTransform transform = rijndaelCipher.CreateEncryptor();
            byte[] plainText = Encoding.UTF8.GetBytes(text);
            byte[] cipherBytes = transform.TransformFinalBlock(plainText, 0, plainText.Length);
            return Convert.ToBase64String(cipherBytes);
        }

        /// <summary>
        /// Returns false without touching the database when there is no DBServer setting; otherwise
        /// returns what PosBiz.LoadSystemParam reports.
        /// </summary>
        protected bool ReloadServiceParam()
        {
            if (!IsDBInit) return false;
            var biz = _business.Create<PosBiz>();
            return biz.LoadSystemParam();
        }

        protected override object PrepareWorking(object argument)
        {
            var biz = _business.Create<LotteryV3Biz>();
            return biz.GetPayRewardInfo();
        }

        /// <summary>
        /// Always returns true; an absent or empty list skips the insert.
        /// </summary>
        protected override bool CompleteWorking(object argument)
        {
            var listInfo = argument as List<RewardLose>;
            if (listInfo == null || listInfo.Count == 0) return true;
            var biz = _business.Create<LotteryV3Biz>();
            biz.InsertRewardLoseData(listInfo);
            return true;
        }
    }
}
