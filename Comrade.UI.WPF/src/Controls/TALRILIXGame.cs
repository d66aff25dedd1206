using System;
using System.Xml;

namespace Comrade.UI.WPF.Controls
{
    /// <summary>
    /// A game of the store, with its box art entries: box elements whose text is the image's
    /// location, e.g. &lt;box width_pixels="32" height_pixels="32"&gt;url&lt;/box&gt;.
    /// </summary>
    public class TALRILIXGame : BelbeTia.Servers.Game
    {
        private readonly XmlDocument info = new XmlDocument();

        /// <summary>
        /// The game's entry in the store's feed.
        /// </summary>
        public XmlDocument Info
        {
            get { return info; }
        }

        /// <summary>
        /// The location of the box art that xpath selects, or defaultLocation when there is none.
        /// </summary>
        public string GetBoxArt(string xpath, string defaultLocation)
        {
            XmlNode box = info.SelectSingleNode(xpath);
            return box == null || String.IsNullOrEmpty(box.InnerText) ? defaultLocation : box.InnerText;
        }
    }
}
