using System.Windows.Forms;

namespace StdbUpdateUsingCabs
{
    /// <summary>
    /// "使用許諾" 画面を制御するクラス
    /// </summary>
    public partial class LicenseForm : Form
    {
        /// <summary>Constructor</summary>
        public LicenseForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ライセンスファイル(RTF)を読み込んで表示します。
        /// </summary>
        /// <param name="path">ライセンスファイルのパス</param>
        public void SetPath(string path)
        {
            this.licenseRichTextBox.LoadFile(path, RichTextBoxStreamType.RichText);
        }
    }
}
