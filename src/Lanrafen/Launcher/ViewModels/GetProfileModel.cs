/*
 * Profile view data: account, community state and disclosure, progress message, content list and
 * achievements. A helper turns the state and the favourite flag into CSS class names.
 */
using Lanrafen.Commons.Defines;
using Lanrafen.Commons.Models.Protocols;
using Lanrafen.Commons.Models.Protocols.Social;
using System.Collections.Generic;
using System.Linq;

namespace Lanrafen.Launcher.ViewModels
{
    public class GetProfileModel
    {
        public bool isMyProfile = false;
        public bool isFavorite;
        public FriendType? friendType;
        public BaseAccount account;
        public CommunityStateDisclosure? community_state_disclosure;
        public CommunityState communityState;
        public ProgressMessageInfoDisp progress_message;
        public List<AccountContentDisp> account_content_list = new List<AccountContentDisp>();
        public int account_content_count;
        public List<AccountContentUniqueConfig> unique_config = new List<AccountContentUniqueConfig>();
        public AccountAchievementInfo achievementInfo;

        /// <summary>
        /// Leave adds -leave and Online adds -online, while other states add nothing; -like is
        /// added only for another user's favourited profile. An Online favourite on someone else's
        /// profile gives "-online -like", and a profile matching no case gives "".
        /// </summary>
        public string GetIconClassStr()
        {
            List<string> classes = new List<string>();
            if (communityState == CommunityState.Leave)
            {
                classes.Add("-leave");
            }
            else if(communityState == CommunityState.Online)
            {
                classes.Add("-online");
            }
            if(!isMyProfile && isFavorite)
            {
                classes.Add("-like");
            }

            if (classes.Count == 0) return "";
            return string.Join(" ",classes);
        }
    }
}
