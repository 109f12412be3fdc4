/*
 * Asks the user to confirm a Studyaid D.B. update, then runs it through a single UpdateFile
 * instance. Starting first checks that at least one target product is installed and may show a
 * licence dialog. It then runs either a system update or a data update, depending on the static
 * UpdateSettingsXmlInfo.IsSystem flag. A data update chains into a system update when any of six
 * Update0 files is in the executable's folder. Every outcome, including errors and cancellation,
 * ends with the form closing.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Linq;

namespace StdbUpdateUsingCabs
{
    /// <summary>
    /// "アップデートの開始" 画面を制御するクラス
    /// </summary>
    public partial class StartUpdateForm : Form
    {
        /// <summary>Constructor</summary>
        public StartUpdateForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// アップデーター開始ボタンをクリックしたときの処理を実装します。
        /// </summary>
        /// <param name="sender">イベントの発生元</param>
        /// <param name="e">イベントデータ</param>
        private void startButton_Click(object sender, EventArgs e)
        {
            // All steps use this one instance, and the closing message reads its successes and
            // InstallFontCount.
            UpdateFile updateFile = new UpdateFile();

            try
            {
                //インストール済み商品の確認
                if (updateFile.GetExistInstallFolderCount() == 0)
                {
                    // The UpdateException catch below shows this text as a warning, and finally
                    // then closes the form.
                    throw new UpdateException("アップデート対象教科の商品がインストールされていません。");
                }

                //ライセンス表示
                if (this.ShowLicense() == false)
                {
                    // A declined licence ends the click without running any update steps.
                    this.Close();
                    return;
                }

                // When IsSystem is neither true nor false, neither branch runs and the finally
                // block just closes the form.
                if (UpdateSettingsXmlInfo.IsSystem == true)
                {
                    //システムアップデート実行
                    updateFile.StartSystemUpdateAll();
                    // The steps run in this order: update files, the deletion list with its
                    // conditions XML, the cache creator, then the result message.
                    updateFile.RunDelFileListAddConditionsXml();
                    updateFile.RunCacheCreator();
                    updateFile.ResultOutMessage((bool)UpdateSettingsXmlInfo.IsSystem);

                    string strMsg = "システムのアップデートを終了します。\n" +
                                    "OKをクリックしてください。";

                    // The font note is added only when there is at least one success and at least
                    // one installed font, so a run with successes but no fonts gets the plain
                    // message.
                    if (updateFile.successes.Count() > 0 && updateFile.InstallFontCount > 0)
                    {
                        strMsg += "\n\n※数研フォントを追加インストールしました。" +
                                  "\n　文字が正しく表示されない場合はパソコンを再起動してください。";
                    }

                    MessageBox.Show(strMsg, "Studyaid D.B. アップデート",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);

                }
                else if (UpdateSettingsXmlInfo.IsSystem == false)
                {
                    //データアップデート実行
                    updateFile.StartDataUpdate();

                    //データアップデート終了表示
                    if (IsSystemUpdateFileInclude() == true)
                    {
                        // This result message is passed false, because IsSystem is only raised
                        // below.
                        updateFile.ResultOutMessage((bool)UpdateSettingsXmlInfo.IsSystem);
                        MessageBox.Show("データのアップデートを終了し、システムのアップデートを開始します。" +
                                        "\nOKをクリックしてください。", "Studyaid D.B. アップデート",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);

                        //システムアップデート実行
                        UpdateSettingsXmlInfo.IsSystem = true;
                        updateFile.StartSystemUpdateAll();
                        updateFile.RunDelFileListAddConditionsXml();
                        updateFile.RunCacheCreator();
                        updateFile.ResultOutMessage((bool)UpdateSettingsXmlInfo.IsSystem);

                        string strMsg = "システムのアップデートを終了します。\n" +
                                        "OKをクリックしてください。";

                        if (updateFile.successes.Count() > 0 && updateFile.InstallFontCount > 0)
                        {
                            strMsg += "\n\n※数研フォントを追加インストールしました。" +
                                      "\n　文字が正しく表示されない場合はパソコンを再起動してください。";
                        }

                        MessageBox.Show(strMsg, "Studyaid D.B. アップデート",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);

                        UpdateSettingsXmlInfo.IsSystem = false;
                    }
                    else
                    {
                        // With no follow-up system files, the data run still performs the deletion
                        // list and cache steps itself.
                        updateFile.RunDelFileListAddConditionsXml();
                        updateFile.RunCacheCreator();
                        updateFile.ResultOutMessage((bool)UpdateSettingsXmlInfo.IsSystem);
                        MessageBox.Show("データのアップデートを終了します。\nOKをクリックしてください。", "Studyaid D.B. アップデート",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
            catch (UpdateException ex)
            {
                // UpdateException text is shown as is under the product title. Any other exception
                // gets a generic prefix and a shorter title.
                MessageBox.Show(ex.Message, "Studyaid D.B. アップデート",
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception ex)
            {
                MessageBox.Show("アップデート中にエラーが発生しました。\n" + ex.Message, "アップデート",
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                // This runs on every path, so the dialog closes after success, a reported error, a
                // declined licence or an unexpected error.
                this.Close();
            }
        }

        /// <summary>
        /// システムアップデートファイルが含まれているかを判定
        /// </summary>
        /// <returns>アップデートファイルが存在すればtrue</returns>
        private bool IsSystemUpdateFileInclude()
        {
            //システムアップデータ存在確認
            if (File.Exists(Path.Combine(Program.ExeFolderPath, "Update0_System.xml")))
            {
                // Returns at the first match. Any of the six names counts, including the data and
                // unsuffixed ones.
                return true;
            }
            if (File.Exists(Path.Combine(Program.ExeFolderPath, "Update0_System.cab")))
            {
                return true;
            }

            //データアップデータ存在確認
            if (File.Exists(Path.Combine(Program.ExeFolderPath, "Update0_Data.xml")))
            {
                return true;
            }
            if (File.Exists(Path.Combine(Program.ExeFolderPath, "Update0_Data.cab")))
            {
                return true;
            }

            if (File.Exists(Path.Combine(Program.ExeFolderPath, "Update0.xml")))
            {
                return true;
            }
            if (File.Exists(Path.Combine(Program.ExeFolderPath, "Update0.cab")))
            {
                return true;
            }

            // Reached only when none of the six files exists.
            return false;
        }

        /// <summary>
        /// アップデーターキャンセルボタンをクリックしたときの処理を実装します。
        /// </summary>
        /// <param name="sender">イベントの発生元</param>
        /// <param name="e">イベントデータ</param>
        private void cancelButton_Click(object sender, EventArgs e)
        {
            // Closes without creating UpdateFile, so nothing is checked or updated.
            this.Close();
        }

        /// <summary>
        /// ライセンス表示
        /// </summary>
        /// <returns>表示結果</returns>
        private bool ShowLicense()
        {
            //表示設定がなければ確認せずにtrue
            if (UpdateSettingsXmlInfo.IsShowLicense == false)
            {
                // Returning true lets the update proceed, so a disabled setting or a missing
                // License.rtf skips the licence step.
                return true;
            }

            //ライセンスファイルをパスを作成して探す。
            string licensePath = Path.Combine(Program.ExeFolderPath, "License.rtf");

            //ファイルがなければ確認せずにtrue
            if (File.Exists(licensePath) == false)
            {
                return true;
            }

            bool result = false;

            //ライセンスファイルを表示
            LicenseForm licenseForm = new LicenseForm();
            licenseForm.SetPath(licensePath);
            // Any result other than OK, such as closing the dialog window, leaves result false,
            // and the caller then stops.
            if (licenseForm.ShowDialog(this) == DialogResult.OK)
            {
                result = true;
            }
            // Forms shown with ShowDialog are hidden, not disposed, when closed, so it is disposed
            // explicitly.
            licenseForm.Dispose();

            return result;
        }
    }
}
