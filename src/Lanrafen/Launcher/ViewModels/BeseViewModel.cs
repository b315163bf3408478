/*
 * Holds a content list and looks up its entries by cuid.
 */
using Lanrafen.Commons.Defines;
using Lanrafen.Commons.Models.Protocols;
using Lanrafen.Launcher.Libraries.Helper;
using System.Collections.Generic;
using System.Linq;

namespace Lanrafen.Launcher.ViewModels
{
    public class BeseViewModel
    {
        public List<ContentInfo> contentList;

        /// <summary>
        /// Returns null when the list is unset or no entry matches; with duplicate cuids the first
        /// one wins.
        /// </summary>
        public ContentInfo GetContentInfo(string cuid)
        {
            if (contentList == null) return null;
            return contentList.FirstOrDefault(x => x.cuid == cuid);
        }
    }
}
