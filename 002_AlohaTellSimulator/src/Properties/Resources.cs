/*
 * Gives the grey right-arrow icon by opening the resource embedded in this assembly and building a
 * new Icon from that stream each time the property is read.
 */
using System.Drawing;
using System.IO;

namespace AlohaTellSimulator.Properties
{
   /// <summary>
   /// 埋め込みリソースの取得クラス
   /// </summary>
   internal static class Resources
   {
      /// <summary>
      /// 灰色の右矢印アイコン
      /// </summary>
      internal static Icon _112_RightArrowShort_Grey
      {
         get
         {
            using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("AlohaTellSimulator.Resources.112_RightArrowShort_Grey.ico"))
            {
               return new Icon(stream);
            }
         }
      }
   }
}
