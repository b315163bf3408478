/*
 * Social window model: account data, community state, avatar list, upload URL, chat terms flag and
 * a message user limit.
 */
using System;
using System.Collections.Generic;
using Lanrafen.Commons.Defines;
using Lanrafen.Commons.Models.Protocols;
using static Lanrafen.Commons.Models.Protocols.GetUserAvatarListResponseModel;

namespace Lanrafen.Launcher.ViewModels
{
    public class SocialModel: BaseLayoutModel
    {
        public Account account_data;
        public CommunityState state;
        public String imageUploadUrl;
        public List<AvatarInfo> iconList;
        public bool requiredChatTermsAgree;
        public int messageUserLimit;

        /// <summary>
        /// Returns "selected" only for the option that matches the current state, so the drop-down
        /// opens on it.
        /// </summary>
        public string isSelectedCommunityState(CommunityState targetState)
        {
            if (state.Equals(targetState)) return "selected";
            return "";
        }
    }
}
