/*
 * A plain display row for an issue list, holding an id, texts and image names.
 */
namespace Mirelor.Mobile.Models
{
    public class IssuesModel
    {
        public long Id { get; set; }
        public string IssuesText { get; set; }
        public string img1 { get; set; }
        public string text2 { get; set; }
        public string UserIcon { get; set; }
    }
}
