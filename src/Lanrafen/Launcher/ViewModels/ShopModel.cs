/*
 * Layout model for the shop: a coin count, shop info and a localized string dictionary.
 */
using System.Collections.Generic;
using Lanrafen.Commons.Models.Protocols;
using Lanrafen.Launcher.ViewModels;

namespace Lanrafen.Launcher.ViewModels
{
    public class ShopModel : BaseLayoutModel
    {
        public int coin;
        public ShopInfo info;
        public Dictionary<string,string> localize;
    }
}
