/*
 * Runs a periodic background job that uploads queued lottery-time entries and writes per-order
 * upload flags back through CompleteWorking. Start creates the data access object and a one-shot
 * timer, and each TryRun calls Run under a lock on the inherited _cacheList before re-arming the
 * timer. When the queue is empty, LoadServerData pulls lost reward records from the
 * RewardLoseDataLoad handler or from the database. It queues the records that already carry an
 * activity id and checks the rest against the prepared PayReward conditions using their sale
 * items. Run then uploads at most 500 queued entries, drops the accepted ones from the queue, and
 * passes the resulting flags to OnInvokeCompleted.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Web;

using JALVINO.Mall.Service.Business;
using JALVINO.Mall.Service.Model;
using JALVINO.Mall.Service.Model.BO;
using JALVINO.Mall.Service.Model.DB;
using JALVINO.Mall.Service.Model.Web;
using JALVINO.Mall.Service.Util;

namespace JALVINO.Mall.Service.Service
{
    public class LotteryUploadTimer : LotteryServiceV3
    {
        private Timer _timer;

        /// <summary>
        /// 从服务端加载抽奖丢失数据（委托方）
        /// </summary>
        public event Func<object, List<RewardLose>> RewardLoseDataLoad;
        /// <summary>
        /// 加载销售的明细（委托方）
        /// </summary>
        public event Func<List<string>, List<MItem>> SaleItemsLoad;

        private int _interval;
        /// <summary>
        /// 执行间隔，单位：毫秒
        /// </summary>
        public int Interval
        {
            get { return _interval; }
            set { _interval = value; }
        }

        public LotteryUploadTimer()
            : base()
        {
            // The default of 3,600,000 ms is one hour. It is counted from the end of one run to
            // the start of the next.
            Interval = 3600000;
        }

        protected override void CreateObject()
        {
            _log = new ULog("servicelog", "lottery3_auto");
            _log.Enable = true;
        }

        /// <summary>
        /// 服务启动方法
        /// </summary>
        public void Start()
        {
            if (_timer == null)
            {
                // Only the first call to Start creates the DBAccess and the timer; later calls do
                // nothing.
                _business = new DBAccess();
                // One-shot timer: first run after 5 seconds, period Timeout.Infinite so it never
                // repeats by itself; TryRun re-arms it.
                _timer = new Timer(TryRun, null, 5000, Timeout.Infinite);
            }
        }

        private void TryRun(object state)
        {
            try
            {
                // The whole run, including the upload and the flag write-back, holds the lock on
                // _cacheList.
                lock (_cacheList)
                {
                    Run();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so the timer is still re-armed below.
                _log.AppendDTLine(ex.Message);
                _log.Error(ex);
            }
            finally
            {
                _business.Dispose();
                _log.Write();
            }

            // Re-arms the timer for a single firing Interval ms from now. Because the timer never
            // repeats by itself, timer runs cannot overlap.
            _timer.Change(Interval, Timeout.Infinite);
        }

        /// <summary>
        /// 执行上传
        /// </summary>
        private void Run()
        {
            // 加载服务端丢失抽奖数据
            List<RewardLose> listReward = LoadServerData();
            // 没有待上传数据：只写回不满足条件的标记（"3"），退出
            if (_cacheList.Count == 0)
            {
                if (listReward != null && listReward.Count > 0) OnInvokeCompleted(listReward);
                return;
            }

            // 大于500条时，只读取前500条
            List<LotteryTime> listTime;
            // For example, with 1,203 queued entries, 500 are uploaded now and the other 703 stay
            // queued for later ticks.
            if (_cacheList.Count > 500)
            {
                listTime = _cacheList.Take(500).ToList();
            }
            else
            {
                listTime = new List<LotteryTime>();
                listTime.AddRange(_cacheList);
            }

            // InvokeWithSuccess may shrink listTime to only the entries the server accepted, so
            // only those are removed from the queue below; the rest are tried again on a later
            // run.
            string uploadFlag = InvokeWithSuccess(listTime);

            // 同步服务端丢失抽奖
            if (listTime.Count > 0)
            {
                foreach (LotteryTime time in listTime)
                {
                    _cacheList.Remove(time);
                }

                if (listReward == null) listReward = new List<RewardLose>();
                foreach (LotteryTime time in listTime)
                {
                    // Each uploaded entry becomes a RewardLose carrying this batch's single flag.
                    // These are appended after any records LoadServerData already marked "3".
                    var r = new RewardLose();
                    r.flow_no = time.orderNo;
                    r.lottery_activity_id = UData.TryParseLong(time.lotteryActivityId);
                    r.git_value = time.addTimes;
                    r.upload_flag = uploadFlag;
                    listReward.Add(r);
                }
            }

            if (listReward != null && listReward.Count > 0)
            {
                OnInvokeCompleted(listReward);
            }
        }

        private List<RewardLose> LoadServerData()
        {
            // Server data is loaded only once the queue has drained, so new lost records are not
            // fetched while earlier entries are still pending.
            if (_cacheList.Count > 0) return null;

            List<RewardLose> listReward = LoadRewardLoseData();
            if (listReward == null || listReward.Count == 0) return null;

            // 加载订单信息
            var listOrder = new List<MOrder>();
            foreach (var r in listReward)
            {
                // Records with activity id 0 need their orders checked against the activity
                // conditions. Records with any other id go straight into the queue for upload.
                if (r.lottery_activity_id == 0)
                {
                    var order = new MOrder();
                    order.FlowNo = r.flow_no;
                    order.CardId = r.card_id;
                    order.OpenId = r.openid;
                    order.PayAmt = r.order_amount;
                    listOrder.Add(order);
                }
                else
                {
                    var c = new LotteryTime();
                    c.orderNo = r.flow_no;
                    c.cardId = r.card_id;
                    c.lotteryActivityId = r.lottery_activity_id.ToString();
                    c.addTimes = r.git_value;
                    c.shopId = MSConfig.ShopId;
                    c.openid = r.openid;
                    _cacheList.Add(c);
                }
            }
            // If every record had an activity id, they are all queued already, and returning null
            // tells Run there are no flags to write yet.
            if (listOrder.Count == 0) return null;

            // 采集活动信息
            object prepared = OnInvokePrepared(null);
            // OnInvokePrepared must yield a PayReward with at least one prize item; otherwise the
            // orders are left unchecked and none of them is flagged.
            if (prepared == null) return null;
            var pay = (PayReward)prepared;
            if (pay == null || pay.PrizeItems == null || pay.PrizeItems.Count == 0) return null;
            if (!string.IsNullOrEmpty(pay.value))
            {
                // pay.value holds the conditions as JSON. When it is empty, Conditions is left as
                // it was.
                pay.Conditions = JsonConvert.DeserializeObject<List<RewardCondition>>(pay.value);
            }

            // 采集销售数据
            LoadSaleData(listOrder);

            // 检查符合条件的订单
            List<RewardLose> listLose = new List<RewardLose>();
            // Orders that LoadSaleData dropped for lacking sale items are neither queued nor
            // flagged here.
            foreach (MOrder order in listOrder)
            {
                // Orders that GetPostData turns into upload data join the queue. Only the rejected
                // ones end up in the returned list for write-back.
                LotteryTime data = GetPostData(pay, order);
                if (data != null)
                {
                    _cacheList.Add(data);
                }
                else
                {
                    RewardLose lose = listReward.Find(t => t.flow_no == order.FlowNo);
                    if (lose != null)
                    {
                        lose.upload_flag = "3";
                        listLose.Add(lose);
                    }
                }
            }
            return listLose;
        }

        private void LoadSaleData(List<MOrder> listOrder)
        {
            // Items are fetched in batches of 50 flow numbers; for example, 120 orders make three
            // calls with 50, 50 and 20 numbers. A null result for a batch leaves those orders
            // without items.
            for (int i = 0; i < listOrder.Count; i += 50)
            {
                var list = listOrder.Skip(i).Take(50).Select(p => p.FlowNo).ToList();
                var items = LoadSaleItems(list);
                if (items == null) continue;

                foreach (string no in list)
                {
                    MOrder order = listOrder.Find(p => p.FlowNo == no);
                    if (order != null)
                    {
                        order.Items = items.Where(t => t.FlowNo == no).ToList();
                    }
                }
            }

            // Orders with no items, whether from a null batch or from having no matching rows, are
            // removed, so the condition checks only see orders that have sales.
            listOrder.RemoveAll(p => p.Items == null || p.Items.Count == 0);
        }

        /// <summary>
        /// 按成功的结果调用接口
        /// </summary>
        /// <param name="listData"></param>
        /// <returns></returns>
        private string InvokeWithSuccess(List<LotteryTime> listData)
        {
            string uploadFlag = string.Empty;
            // The whole list is sent in one call. The switch then maps the reply code to the flag
            // and may trim listData in place.
            AddLotteryTimeResponse result = InvokeService<AddLotteryTimeResponse>(listData);
            switch (result.code)
            {
                case 1000:
                    uploadFlag = "1";
                    break;
                case 2001:
                    // Code 2001 keeps only the entries whose orderNo appears in result.data. The
                    // removed entries stay in the queue.
                    listData.RemoveAll(d => !result.data.Contains(d.orderNo));
                    uploadFlag = "1";
                    break;
                case 2002:
                    uploadFlag = "2";
                    break;
                default:
                    // Any other code empties the list, so Run removes nothing from the queue and
                    // no uploaded entry gets a flag. The entries are retried on the next run.
                    listData.Clear();
                    break;
            }
            return uploadFlag;
        }

        /// <summary>
        /// 加载抽奖丢失数据
        /// </summary>
        /// <returns></returns>
        private List<RewardLose> LoadRewardLoseData()
        {
            // An attached handler replaces the database read. With several handlers attached, only
            // the last one's return value is used.
            if (RewardLoseDataLoad != null)
            {
                return RewardLoseDataLoad(null);
            }

            var biz = _business.Create<LotteryV3Biz>();
            return biz.GetRewardLoseData(MSConfig.BranchNo);
        }

        /// <summary>
        /// 加载销售明细
        /// </summary>
        /// <param name="listFlowNo"></param>
        /// <returns></returns>
        private List<MItem> LoadSaleItems(List<string> listFlowNo)
        {
            if (SaleItemsLoad != null)
            {
                return SaleItemsLoad(listFlowNo);
            }

            var biz = _business.Create<LotteryV3Biz>();
            return biz.GetSaleItems(listFlowNo);
        }

        /// <summary>
        /// 更新销售数据
        /// </summary>
        /// <param name="argument"></param>
        /// <returns></returns>
        protected override bool CompleteWorking(object argument)
        {
            // Takes the RewardLose list and writes its flags through LotteryV3Biz using the shared
            // _business. It reports true whenever no exception is thrown.
            List<RewardLose> list = argument as List<RewardLose>;

            LotteryV3Biz biz = _business.Create<LotteryV3Biz>();
            biz.UpdateRewardLoseData(list);
            return true;
        }
    }
}
