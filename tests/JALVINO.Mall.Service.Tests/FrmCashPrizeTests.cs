/*
 * Drives FrmCashPrize on its own STA thread, as a host would, after TestDb.Reset and TestStub.Use.
 * Show opens the dialog modally and lets a form timer press 確定 as soon as that button is visible,
 * keeping the message label. The test expects id 2 to cash with 操作成功, and id 3 to be refused with
 * a left-aligned message naming it.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using JALVINO.Mall.Service.Model.Web;
using JALVINO.Mall.Service.UI;

namespace JALVINO.Mall.Service.Tests
{
    public class FrmCashPrizeTests
    {
        /// <summary>
        /// Shows the dialog; once 确定 appears, keeps the label and presses it.
        /// </summary>
        private static FrmCashPrize Show(long id, List<Label> labels)
        {
            var form = new FrmCashPrize(new List<LExchangePrize> { new LExchangePrize { id = id } });
            // A forms timer ticks on this thread's message loop, so it fires while the modal loop
            // of ShowDialog runs.
            var poll = new System.Windows.Forms.Timer { Interval = 100 };
            poll.Tick += (sender, e) =>
            {
                var confirm = (Button)form.Controls["btnConfirm"];
                if (!confirm.Visible) return;
                poll.Stop();
                labels.Add((Label)form.Controls["lblMsg"]);
                confirm.PerformClick();
            };
            poll.Start();
            form.ShowDialog();
            return form;
        }

        [Fact]
        public void ShowDialog_ShowsServerAnswerAndCashResult()
        {
            TestDb.Reset();
            TestStub.Use();
            var labels = new List<Label>();
            var results = new List<bool>();

            // One UI thread for both dialogs, as in a host (Mono's forms do not start on a second one).
            var thread = new Thread(() =>
            {
                results.Add(Show(2, labels).CashResult);
                results.Add(Show(3, labels).CashResult);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            // Join returns false after 30 seconds if a dialog never closes, so the test fails
            // instead of waiting forever.
            Assert.True(thread.Join(30000));
            Assert.Equal(new[] { true, false }, results);
            Assert.Equal("操作成功", labels[0].Text);
            Assert.Contains("以下中奖记录未能兑换：3", labels[1].Text);
            Assert.Equal(ContentAlignment.MiddleLeft, labels[1].TextAlign);
        }
    }
}
