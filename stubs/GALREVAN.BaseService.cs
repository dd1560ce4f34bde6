// Stand-in for the maker's GALREVAN.BaseService module, which no registry serves here: the partner
// entity and the result of a spreadsheet check.
using GALREVAN.BaseService.Entities;
using Syncfusion.XlsIO;

namespace GALREVAN.BaseService.Entities
{
    /// <summary>A partner: a customer or supplier, person or company.</summary>
    public class ResPartnerEntity
    {
        public string Type { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public bool? IsCompany { get; set; }
        public bool IsActive { get; set; }
        public bool Customer { get; set; }
        public bool Supplier { get; set; }
        public string Vat { get; set; }
        public string Function { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string Mobile { get; set; }
        public string Website { get; set; }
        public string Fax { get; set; }
        public string Province { get; set; }
        public string ProvinceName { get; set; }
        public string District { get; set; }
        public string DistrictName { get; set; }
        public string Ward { get; set; }
        public string WardName { get; set; }
        public string Street { get; set; }
        public string Street2 { get; set; }
        public string Zip { get; set; }
        public string Comment { get; set; }
    }
}

namespace GALREVAN.BaseService.ImportExportCommon.Models
{
    /// <summary>A checked upload: the sheet with its error column, the valid rows and the counts.</summary>
    public class ValidateImportExcelModel
    {
        public IWorkbook Workbook { get; set; }
        public List<ResPartnerEntity> ListResPartnerValid { get; set; } = new List<ResPartnerEntity>();
        public int TotalRecords { get; set; }
        public bool ValidTemplate { get; set; }
    }
}
