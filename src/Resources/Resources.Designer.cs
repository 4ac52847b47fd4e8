namespace DSTARAP.Resources {
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DSTARAP.Resources.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   現在のスレッドの CurrentUICulture プロパティをすべてオーバーライドします。
        ///   後者は、このリソース クラスを使用して、厳密に型指定された
        ///   すべてのリソース参照検索に対して、実行されます。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   1215N,default,DSTARMessageManagement 3 に類似したローカライズされた文字列を検索します。
        /// </summary>
        internal static string ALLOWEDCALLSIGN_INCORRECT {
            get {
                return ResourceManager.GetString("ALLOWEDCALLSIGN_INCORRECT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   1215M,GWCNIDX,DSTARCFileSearch 3 に類似したローカライズされた文字列を検索します。
        /// </summary>
        internal static string GWCALLSIGN_INCORRECT {
            get {
                return ResourceManager.GetString("GWCALLSIGN_INCORRECT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   1215X,MSADR,DSTARCFileSearch 3 に類似したローカライズされた文字列を検索します。
        /// </summary>
        internal static string MANAGEMENTSERVERADDRESS_INCORRECT {
            get {
                return ResourceManager.GetString("MANAGEMENTSERVERADDRESS_INCORRECT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   1215I,Network,Unknow 3 に類似したローカライズされた文字列を検索します。
        /// </summary>
        internal static string NETWORK_ERROR {
            get {
                return ResourceManager.GetString("NETWORK_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   1215X,Network,Unknow 3 に類似したローカライズされた文字列を検索します。
        /// </summary>
        internal static string NETWORK_START_FAILED {
            get {
                return ResourceManager.GetString("NETWORK_START_FAILED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   1215O,USB,DCMessage 3 に類似したローカライズされた文字列を検索します。
        /// </summary>
        internal static string USB_NOT_CONNECTED {
            get {
                return ResourceManager.GetString("USB_NOT_CONNECTED", resourceCulture);
            }
        }
    }
}
