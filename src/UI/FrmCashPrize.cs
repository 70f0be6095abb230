/*
 * Shows a small bordered dialog that redeems a batch of prizes. On load it displays a processing
 * message and runs BatchExchangePrizeService.Invoke with the prize list on a BackgroundWorker.
 * When the work finishes, it shows the returned message, reveals the confirm button, and stores
 * the success value in CashResult so the caller can read it after the dialog closes.
 */
using JALVINO.Mall.Service.Model;
using JALVINO.Mall.Service.Model.Web;
using JALVINO.Mall.Service.Service;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace JALVINO.Mall.Service.UI
{
    public partial class FrmCashPrize : FrmBase
    {
        /// <summary>
        /// 兑奖的奖品
        /// </summary>
        private List<LExchangePrize> _listPrize;

        private bool _cashResult;
        /// <summary>
        /// 兑奖结果
        /// </summary>
        public bool CashResult
        {
            get { return _cashResult; }
            set { _cashResult = value; }
        }

        #region Paint

        private Color _borderColor = Color.Black;

        #endregion

        private BatchExchangePrizeService _service = new BatchExchangePrizeService();

        public FrmCashPrize()
        {
            InitializeComponent();
        }

        public FrmCashPrize(List<LExchangePrize> listPrize)
            : this()
        {
            // The list is handed to the service unchanged in worker_DoWork.
            _listPrize = listPrize;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            using (Pen pen = new Pen(_borderColor))
            {
                // Using Width - 1 and Height - 1 keeps the right and bottom edges of the one-pixel
                // border inside the form.
                e.Graphics.DrawRectangle(pen, 0, 0, this.Width - 1, this.Height - 1);
            }
        }

        private void FrmCashPrize_Load(object sender, EventArgs e)
        {
            lblMsg.Text = "系统处理中...";
            using (BackgroundWorker worker = new BackgroundWorker())
            {
                worker.DoWork += new DoWorkEventHandler(worker_DoWork);
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// This handler runs on the UI thread, so the label and button can be updated directly.
        /// Failure messages are left-aligned, while success keeps the designer's centered
        /// alignment.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            MInvokeResult result = e.Result as MInvokeResult;
            if (!result.Success)
            {
                lblMsg.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            }
            lblMsg.Text = result.Message;
            btnConfirm.Visible = true;

            this.CashResult = result.Success;
        }

        /// <summary>
        /// This runs off the UI thread, and the service result travels back to the completion
        /// handler through e.Result.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            MInvokeResult result = _service.Invoke(_listPrize);
            e.Result = result;
        }

        private void btnConfirm_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
