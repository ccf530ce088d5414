// Stand-in for the maker's commons library (AbCommons): the program's identity.
namespace AbCommons.Models
{
    public class AppInformation
    {
        public string AppId { get; set; }
        public string AppName { get; set; }
        public string CompanyName { get; set; }
    }
}
