/*
 * Row models for user and settings option lists; user options add toggle and permission flags that
 * settings options lack.
 */
using SQLite;

namespace Mirelor.Mobile.Models
{
    public class UserOptions
    {
        public string OptionIcon { get; set; }
        public string OptionName { get; set; }
        public bool IsIcon { get; set; }
        public string OptionId { get; set; }
        public bool IsToggle { get; set; }
        public bool IsAllow { get; set; }

    }
    public class SettingOptions
    {
        public string OptionIcon { get; set; }
        public string OptionName { get; set; }
        public bool IsIcon { get; set; }
        public string OptionId { get; set; }
    }
}
