using System.Collections.Generic;
using Lanrafen.Commons.Defines;

namespace Lanrafen.Commons.Models.Protocols
{
    /// <summary>
    /// Achievement totals of an account.
    /// </summary>
    public class AccountAchievementInfo
    {
        public int level;
        public int point;
        public int coin;
        public int platinum;
        public int gold;
        public int silver;
        public int bronze;
        public List<ContentInfo> contents;

        /// <summary>
        /// Achievement totals of one content.
        /// </summary>
        public class ContentInfo
        {
            public string content_unique_id;
            public string icon_url;
            public string name;
            public int point;
            public int platinum;
            public int gold;
            public int silver;
            public int bronze;
            public string update_date;
        }
    }

    /// <summary>
    /// API request of /api/shop/exchange_item.
    /// </summary>
    public class ExchangeShopItemRequestModel
    {
        public string acc_id;
        public string item_id;
    }

    /// <summary>
    /// API response of /api/shop/exchange_item.
    /// </summary>
    public class ExchangeShopItemResponseModel
    {
        public string item_id;
        public int coin;
    }

    /// <summary>
    /// API request of /api/achievement/get.
    /// </summary>
    public class GetAchievementRequestModel
    {
        public string acc_id;
        public LanguageDefine language_type;
    }

    /// <summary>
    /// API response of /api/achievement/get.
    /// </summary>
    public class GetAchievementResponseModel
    {
        public AccountAchievementInfo achievementInfo;
    }

    /// <summary>
    /// API request of /api/achievement/get_content.
    /// </summary>
    public class GetContentAchievementRequestModel
    {
        public string acc_id;
        public string content_unique_id;
        public LanguageDefine language_type;
    }

    /// <summary>
    /// API response of /api/achievement/get_content.
    /// </summary>
    public class GetContentAchievementResponseModel
    {
        public AccountAchievementInfo.ContentInfo content_info;
        public List<ToSignalSvAchievementRequestModel.ContentInfo> trophies;
    }

    /// <summary>
    /// API request of /api/shop/get_items.
    /// </summary>
    public class GetShopItemsRequestModel
    {
        public string acc_id;
        public LanguageDefine language_type;
    }

    /// <summary>
    /// API response of /api/shop/get_items.
    /// </summary>
    public class GetShopItemsResponseModel
    {
        public ShopInfo shopInfo;
    }

    /// <summary>
    /// Items of the shop.
    /// </summary>
    public class ShopInfo
    {
        public List<ShopItem> items;

        /// <summary>
        /// One shop item and whether the account owns and uses it.
        /// </summary>
        public class ShopItem
        {
            public string item_id;
            public int price;
            public bool isOwn;
            public bool isUse;
            public string content_unique_id;
            public string image_url;
            public string font_color;
            public string background_color;
        }
    }
}
