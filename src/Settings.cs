using System;
using System.Collections.Generic;

namespace DSTARAP
{
    /// <summary>
    /// 設定データ
    /// </summary>
    [Serializable]
    public class Settings
    {
        /// <summary>
        /// サーバーアドレス
        /// </summary>
        public String serveraddress;

        /// <summary>
        /// 自局コールサイン
        /// </summary>
        public String mycallsign;

        /// <summary>
        /// ゲートウェイ型DVアダプタか
        /// </summary>
        public int gwtype;

        /// <summary>
        /// COMポート
        /// </summary>
        public String comport;

        /// <summary>
        /// シリアルモードに設定するコールサイン
        /// </summary>
        public Boolean checkcallsign;

        /// <summary>
        /// 使用許可コールサイン
        /// </summary>
        public List<String> allowedcallsign = new List<String>();
    }
}
