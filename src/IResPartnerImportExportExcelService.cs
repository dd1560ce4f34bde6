using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using GALREVAN.BaseService.Entities;
using GALREVAN.BasePartner.ImportExportExcelBusiness.Model;
using GALREVAN.Framework.Business;
using GALREVAN.ResContacts.Models;

namespace GALREVAN.BasePartner.ImportExportExcelBusiness
{
    /// <summary>
    /// Contract for moving partner records between spreadsheets, JSON files and storage. Every
    /// member takes applicationId first, so each call works within a single application. The string
    /// type is passed to every member except ExportExcelList, and an import should use the same
    /// type as the template or validation it follows. ImportExcel and GetResultValidate return the
    /// same model, so a caller can check ValidTemplate and TotalRecords before relying on
    /// ResPartners. Only ImportExcel and DownloadTemplateExcel receive the acting user. The
    /// spreadsheet outputs come back as MemoryStream, which the caller then holds and disposes. The
    /// JSON pair works on server file paths rather than uploads and returns no result.
    /// </summary>
    public interface IResPartnerImportExportExcelService
    {
        /// <summary>
        /// Import excel
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="file"></param>
        /// <param name="webRoot"></param>
        /// <param name="type"></param>
        /// <param name="actor"></param>
        /// <returns></returns>
        Task<ResPartnerResponseImportExcelModel> ImportExcel(Guid applicationId, IFormFile file, string webRoot, string type, RequestUser actor);

        /// <summary>
        /// DownloadValidateExcel
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="webRoot"></param>
        /// <param name="file"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        Task<MemoryStream> DownloadValidateExcel(Guid applicationId, string webRoot, IFormFile file, string type);

        /// <summary>
        ///  Get kết quả file excel
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="file"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        Task<ResPartnerResponseImportExcelModel> GetResultValidate(Guid applicationId, IFormFile file, string type);

        /// <summary>
        /// Tải Mẫu Excel
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="actor"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        Task<MemoryStream> DownloadTemplateExcel(Guid applicationId, RequestUser actor, string type);

        /// <summary>
        /// Export List Excel
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="queryString"></param>
        /// <returns></returns>
        Task<MemoryStream> ExportExcelList(Guid applicationId, ResPartnerQueryModel queryString);

        /// <summary>
        /// Export Respartner To Json
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="rootPath"></param>
        /// <param name="filename"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        Task ExportJsonRespartners(Guid applicationId, string rootPath, string filename, string type);

        /// <summary>
        /// Import respartner from Json File
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="filePath"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        Task ImportJsonRespartners(Guid applicationId, string filePath, string type);
    }
}
