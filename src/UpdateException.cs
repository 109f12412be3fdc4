using System;

namespace StdbUpdateUsingCabs
{
    /// <summary>
    /// アップデート処理の例外
    /// </summary>
    public class UpdateException : Exception
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="message">メッセージ</param>
        public UpdateException(string message) : base(message)
        {
        }
    }
}
