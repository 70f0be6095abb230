/*
 * Base form that removes the standard window frame and title bar.
 */
using System.Windows.Forms;

namespace JALVINO.Mall.Service.UI
{
    /// <summary>
    /// 窗体基类：无边框，边框由子窗体自绘
    /// </summary>
    public class FrmBase : Form
    {
        public FrmBase()
        {
            this.FormBorderStyle = FormBorderStyle.None;
        }
    }
}
