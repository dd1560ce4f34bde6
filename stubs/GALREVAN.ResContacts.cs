// Stand-in for the maker's GALREVAN.ResContacts module, which no registry serves here.
namespace GALREVAN.ResContacts.Models
{
    /// <summary>A page of partners, of one type when Type is given; without paging values, the first page.</summary>
    public class ResPartnerQueryModel
    {
        public int? CurrentPage { get; set; }
        public int? PageSize { get; set; }
        public string Type { get; set; }
    }
}
