/*
 * Runs the library's services once each from the command line and prints what they return: the
 * activity list, the chance grant for one paid order, and page 1 (10 per page) of lottery and
 * winning records. args[0] is the flow number and is also used to form the card id and openId.
 * args[1] is the pay amount, parsed with the current culture, and each further argument is one
 * item number. When page 1 of winning records holds a record with cashTime 0, the first such
 * record is offered to the cash dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALVINO.Mall.Service.Model;
using JALVINO.Mall.Service.Model.BO;
using JALVINO.Mall.Service.Model.Web;
using JALVINO.Mall.Service.Service;
using JALVINO.Mall.Service.UI;

namespace JALVINO.Mall.Service.Example
{
    /// <summary>
    /// A host's part: Example.exe FLOWNO AMOUNT [ITEMNO]; settings in App.config.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// FrmCashPrize at the end is a Windows Forms dialog, which needs a single-threaded
        /// apartment.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            var activities = new LActivityService().Invoke(null);
            Console.WriteLine("Activities: {0}", activities.Message);
            // A null Result casts to null and is replaced by an empty list.
            foreach (var activity in (List<LActivity>)activities.Result ?? new List<LActivity>())
            {
                Console.WriteLine("  {0} {1}", activity.id, activity.name);
            }

            var items = args.Skip(2).Select(no => new MItem { FlowNo = args[0], ItemNo = no }).ToList();
            var order = new MOrder { FlowNo = args[0], CardId = "card-" + args[0], OpenId = "open-" + args[0], PayAmt = decimal.Parse(args[1]), Items = items };
            var chances = new LotteryServiceV3().Invoke(order);
            Console.WriteLine("Chances for {0}: {1}", order.FlowNo, chances == null ? "no campaign met" : chances.Success ? "granted" : "not granted");

            var records = new LRecordService().Invoke(new LRecordRequest { pageNo = 1, pageSize = 10 });
            Console.WriteLine("Lottery records: {0}", records.Message);
            // The cast of Result is reached only when Success is true.
            foreach (var record in records.Success ? ((LRecordPageResponse)records.Result).records : new List<LRecordIndex>())
            {
                Console.WriteLine("  {0} {1}", record.orderNo, record.CreatedTimeString);
            }

            var winnings = new LWinningRecordService().Invoke(new WinningRecordRequest { pageNo = 1, pageSize = 10 });
            Console.WriteLine("Winning records: {0}", winnings.Message);
            var list = winnings.Success ? ((WinningRecordPageResponse)winnings.Result).records : new List<LWinningRecordIndex>();
            foreach (var record in list)
            {
                Console.WriteLine("  {0} {1} won {2} cashed {3}", record.id, record.prizeName, record.CreatedTimeString, record.CashTimeString);
            }

            var open = list.FirstOrDefault(r => r.cashTime == 0);
            if (open == null) return;
            using (var dialog = new FrmCashPrize(new List<LExchangePrize> { new LExchangePrize { id = open.id } }))
            {
                dialog.ShowDialog();
                Console.WriteLine("CashResult for {0}: {1}", open.id, dialog.CashResult);
            }
        }
    }
}
