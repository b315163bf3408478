/*
 * Terms view model, plus a result shape carrying the cuid, terms id and next-terms flag.
 */
using Lanrafen.Commons.Defines;
using Lanrafen.Commons.Models.Protocols;

namespace Lanrafen.Launcher.ViewModels
{
    public class TermsContentModel : BaseLayoutModel
    {
        public string cuid;
        public ContentTermsInfo terms_data;
        public bool nextTerms;
        public string confirm;
        /// <summary>
        /// Stores the flag as the text "true" or "false".
        /// </summary>
        public void setConfirm(bool confirm)
        {
            this.confirm = confirm? "true":"false";
        }
    }
    public class TermsContentResultModel
    {
        public string cuid;
        public int terms_id;
        public bool nextTerms;
    }
}
