using GALREVAN.BaseService.Entities;
using System.Collections.Generic;

namespace GALREVAN.BasePartner.ImportExportExcelBusiness
{
    /// <summary>
    /// Result of one spreadsheet import: the count read, the partner records, and whether the file
    /// matched the template.
    /// </summary>
    public class ResPartnerResponseImportExcelModel
    {
        /// <summary>
        /// Số bản ghi
        /// </summary>
        public int TotalRecords { get; set; }
        /// <summary>
        /// Danh sách bản ghi
        /// </summary>
        public List<ResPartnerEntity> ResPartners { get; set; }

        /// <summary>
        /// Whether the uploaded file matched the expected template.
        /// </summary>
        public bool ValidTemplate { get; set; }
    }
}
