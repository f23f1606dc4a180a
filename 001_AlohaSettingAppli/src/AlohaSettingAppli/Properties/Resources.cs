/*
 * Gives the window icon by opening the resource embedded in this assembly and building a new Icon
 * from that stream each time the property is read.
 */
using System.Drawing;
using System.IO;

namespace AlohaSettingAppli.Properties
{
    /// <summary>
    /// 埋め込みリソースの取得クラス
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// ウィンドウ用アイコン
        /// </summary>
        internal static Icon AlohaPC1_PATN2_16
        {
            get
            {
                using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("AlohaSettingAppli.Resources.AlohaPC1_PATN2_16.ico"))
                {
                    return new Icon(stream);
                }
            }
        }
    }
}
