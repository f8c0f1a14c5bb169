/*
 * Plain model with no SQLite attributes for one alert as a whole: its ids, message, numeric status
 * and assignee, plus the instance, rule, user and comment list nested as full objects.
 */
using System;
using System.Collections.Generic;

namespace Mirelor.Mobile.Models
{
    /// <summary>
    /// TaskDetail Model
    /// </summary>
    public class TaskDetail
    {
        public string UID_Alert { get; set; }
        public string UID_Instance { get; set; }
        public string UID_Rule { get; set; }
        public string Message_Alert { get; set; }
        public int Status { get; set; }
        public string Assigned_To { get; set; }
        public DateTime Created_Date { get; set; }
        public DateTime Updated_Date { get; set; }
        public Instance Instance  { get; set; }
        public Rule Rule { get; set; }
        public User User { get; set; }
        public List<AlertComment> AlertComments { get; set; }
    }

}
