namespace Mirelor.Mobile.Models
{
    /// <summary>
    /// Priority Model
    /// </summary>
    public class Priority
    {
        public string Name_Priority { get; set; }
    }
}
