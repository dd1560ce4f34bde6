using System.Collections.Generic;
using GALREVAN.BaseService.Entities;

namespace GALREVAN.BasePartner.ImportExportExcelBusiness.Model
{
    /// <summary>
    /// model import file excel
    /// </summary>
    public class ResPartnerResponseImportExcelModel
    {
        /// <summary>
        /// tổng bản ghi
        /// </summary>
        public int TotalRecords { get; set; }
        /// <summary>
        /// danh sách respartner sẽ import
        /// </summary>
        public List<ResPartnerEntity> ResPartners { get; set; }
        /// <summary>
        /// dúng template?
        /// </summary>
        public bool ValidTemplate { get; set; }
    }
}
