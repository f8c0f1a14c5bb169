/*
 * Rule row for the local SQLite cache, keyed on UID_Alert. Its StatusIcon maps the numeric
 * priority to an icon name and, as it does so, sets PriorityText to the translated label;
 * PriorityText and Priorities are not columns.
 */
using Mirelor.Mobile.Translations;
using SQLite;
using System;
using System.Collections.Generic;

namespace Mirelor.Mobile.Models
{
    /// <summary>
    /// Rule Model
    /// </summary>
    public class Rule
    {
        [PrimaryKey]
        public string UID_Alert { get; set; }
        public string UID_Rule { get; set; }
        public string Name_Rule { get; set; }
        public string Description_Rule { get; set; }
        public string UID_Instance { get; set; }
        public string Rule_Type { get; set; }
        public string module { get; set; }
        public int Priority_Rule { get; set; }
        public bool Rule_Enabled { get; set; }
        public DateTime Created_Date { get; set; }
        public DateTime Updated_Date { get; set; }
        [Ignore]
        public string PriorityText { get; set; }
        [Ignore]
        public List<Priority> Priorities { get; set; }
        /// <summary>
        /// PriorityText is only set once this getter has been read; before that it holds whatever
        /// was assigned to it directly.
        /// </summary>
        public string StatusIcon
        {
            get
            {
                switch (Priority_Rule)
                {
                    case 0:
                        PriorityText = Translations.Translations.LowText;
                        return "LowPriority";
                    case 1:
                        PriorityText = Translations.Translations.MediumText;
                        return "MediumPriority";
                    // Every value other than 0 and 1, such as 2, 5 or -1, is shown as high.
                    default:
                        PriorityText = Translations.Translations.HighText;
                        return "LongArrow";
                }
            }
        }
    }

}
