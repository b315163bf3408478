/*
 * Holds a batch of badge updates, each giving a badge type, a string value and a select id.
 */
using Lanrafen.Commons.Defines;

using System.Collections.Generic;

namespace Lanrafen.Launcher.Models
{
    public class BadgeUpdateModel
    {
        /// <summary>
        /// Starts empty so callers can add entries without creating the list first.
        /// </summary>
        public List<BadgeUpdateInfo> badge_update_list = new List<BadgeUpdateInfo>();

        public class BadgeUpdateInfo
        {
            public BadgeType badge_type;
            public string value;
            public string select_id;
        }
    }
}
