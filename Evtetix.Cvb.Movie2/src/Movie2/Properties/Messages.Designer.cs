namespace Evtetix.Cvb.Movie2.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションを指定して
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Messages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Messages() {
        }
        
        /// <summary>
        ///   このクラスによって使用されるキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Evtetix.Cvb.Movie2.Properties.Messages", typeof(Messages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての検索リソースに対し、
        ///   現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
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
        ///   {0} オブジェクトは破棄されました。 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string GenericObjectDisposed {
            get {
                return ResourceManager.GetString("GenericObjectDisposed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   {0} は無効な操作です。 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string InvalidOperation {
            get {
                return ResourceManager.GetString("InvalidOperation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   値 &apos;{0}&apos; はサポートされていません。 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string UnsupportedValue {
            get {
                return ResourceManager.GetString("UnsupportedValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   値は &apos;0&apos; よりも大きくする必要があります。現在の値: &apos;{0}&apos;。 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string ValueNotGreaterZero {
            get {
                return ResourceManager.GetString("ValueNotGreaterZero", resourceCulture);
            }
        }
    }
}
