// Stand-in for the two servers that the library posts to, which cannot be reached here:
// the marketing API (RequestData with AES-128-CBC data) and the store API of LotteryServiceV2
// (hex DES body). It keeps its state in memory, starting from its data file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace JALVINO.Mall.Service.Stubs.ApiStub
{
    public class StubServer
    {
        private readonly JObject _data;

        private readonly Dictionary<string, int> _chances = new Dictionary<string, int>();

        private HttpListener _listener;

        /// <summary>
        /// Lottery records taken by addLotteryTime
        /// </summary>
        public JArray LotteryRecords { get; } = new JArray();

        public StubServer(string dataFile)
        {
            _data = JObject.Parse(File.ReadAllText(dataFile));
        }

        /// <summary>
        /// Store API: chances of an openId for an award
        /// </summary>
        public int Chances(string openId, long awardId)
        {
            int count;
            _chances.TryGetValue(openId + "/" + awardId, out count);
            return count;
        }

        public void Start(int port)
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        private void Listen()
        {
            while (true)
            {
                var context = _listener.GetContext();
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                JObject answer = null;
                var status = 404;
                try
                {
                    lock (this)
                    {
                        answer = Answer(context.Request.Url, body);
                    }
                }
                catch (Exception)
                {
                    status = 500;
                }
                var bytes = Encoding.UTF8.GetBytes(answer == null ? string.Empty : answer.ToString());
                context.Response.StatusCode = answer == null ? status : 200;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private JObject Answer(Uri url, string body)
        {
            var path = url.AbsolutePath;
            if (path == "/OperAtion/T" && url.Query.Contains("operation=UpdateAwardVipNum")) return UpdateAwardVipNum(body);

            JObject request;
            JToken argument;
            try
            {
                request = JObject.Parse(body);
                argument = JToken.Parse(DecryptAes((string)request["data"]));
            }
            catch (Exception)
            {
                return Code(1001, "解密失败");
            }
            var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            if (path.EndsWith("/addLotteryTime")) return AddLotteryTime((JArray)argument, now);
            if (path.EndsWith("/lottery/record/page")) return Page(LotteryRecords, argument, (string)request["shopId"]);
            if (path.EndsWith("/winning/record/page")) return Page((JArray)_data["winningRecords"], argument, (string)request["shopId"]);
            if (path.EndsWith("/getActivityList"))
            {
                var answer = Code(1000, string.Empty);
                answer["data"] = _data["activities"];
                return answer;
            }
            if (path.EndsWith("/batchExchangePrize")) return BatchExchangePrize((JArray)argument, now);
            return null;
        }

        /// <summary>
        /// Takes each time of a known activity whose order it has not seen
        /// </summary>
        private JObject AddLotteryTime(JArray times, long now)
        {
            var activities = _data["activities"].Select(a => (string)a["id"]).ToList();
            var taken = new JArray();
            foreach (JObject time in times)
            {
                var orderNo = (string)time["orderNo"];
                if (!activities.Contains((string)time["lotteryActivityId"]) || LotteryRecords.Any(r => (string)r["orderNo"] == orderNo)) continue;
                var record = (JObject)time.DeepClone();
                record["createdTime"] = now;
                LotteryRecords.Add(record);
                taken.Add(orderNo);
            }
            if (taken.Count == 0) return Code(2002, "没有可增加的抽奖次数");
            if (taken.Count == times.Count) return Code(1000, string.Empty);
            var answer = Code(2001, "部分订单未增加抽奖次数");
            answer["data"] = taken;
            return answer;
        }

        /// <summary>
        /// The shop's records, newest first, page pageNo (from 1) of pageSize
        /// </summary>
        private JObject Page(JArray records, JToken request, string shopId)
        {
            var pageNo = (int)request["pageNo"];
            var pageSize = (int)request["pageSize"];
            var answer = Code(1000, string.Empty);
            answer["records"] = new JArray(records.Where(r => (string)r["shopId"] == shopId)
                .OrderByDescending(r => (long)r["createdTime"]).Skip((pageNo - 1) * pageSize).Take(pageSize));
            return answer;
        }

        private JObject BatchExchangePrize(JArray prizes, long now)
        {
            var failed = new List<string>();
            foreach (var prize in prizes)
            {
                var record = _data["winningRecords"].FirstOrDefault(r => (long)r["id"] == (long)prize["id"] && (long)r["cashTime"] == 0);
                if (record == null)
                {
                    failed.Add((string)prize["id"]);
                }
                else
                {
                    record["cashTime"] = now;
                }
            }
            if (failed.Count == 0) return Code(1000, string.Empty);
            return Code(2003, "以下中奖记录未能兑换：" + string.Join(",", failed));
        }

        /// <summary>
        /// Body: shopId, card type, openId, activity id, award id, num; adds num chances
        /// </summary>
        private JObject UpdateAwardVipNum(string body)
        {
            try
            {
                var lines = DecryptDes(body).Split('\n');
                if (lines.Length == 6)
                {
                    var key = lines[2] + "/" + lines[4];
                    _chances[key] = Chances(lines[2], long.Parse(lines[4])) + int.Parse(lines[5]);
                    return new JObject { ["ErrorNo"] = 0, ["Data"] = _chances[key] };
                }
            }
            catch (Exception)
            {
            }
            return new JObject { ["ErrorNo"] = 1, ["ErrorInfo"] = "请求数据无效" };
        }

        private static JObject Code(int code, string message)
        {
            return new JObject { ["code"] = code, ["message"] = message };
        }

        private string DecryptAes(string data)
        {
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = Encoding.UTF8.GetBytes((string)_data["key"]);
                aes.IV = Encoding.UTF8.GetBytes((string)_data["iv"]);
                var bytes = Convert.FromBase64String(data);
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        /// <summary>
        /// Key and IV: the first 8 characters of the upper-case MD5 hex of desKey
        /// </summary>
        private string DecryptDes(string hex)
        {
            string hash;
            using (var md5 = MD5.Create())
            {
                hash = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes((string)_data["desKey"]))).Replace("-", string.Empty);
            }
            var bytes = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
            using (var des = DES.Create())
            {
                des.Key = des.IV = Encoding.ASCII.GetBytes(hash.Substring(0, 8));
                return Encoding.Default.GetString(des.CreateDecryptor().TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }
    }
}
