/*
 * Reads a partner list uploaded as a spreadsheet in a fixed nineteen-column layout (A to S) and
 * checks its header against the CSV template in the web root's ExcelTemplate folder. It then
 * checks every data row, writes each row's errors into column S and saves the rows that passed.
 * ValidateExcel does all of the checking; DownloadValidateExcel, ImportExcel and GetResultValidate
 * each call it, and each closes the workbook it leaves open. The same template file is the
 * starting point for the blank-template download and the list export, which fill rows from row 2
 * in the layout the import reads. Two background jobs move partners of one type to and from a JSON
 * file, paging 100 at a time on export.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using GALREVAN.BaseContact.Business.ResPartners;
using GALREVAN.BaseService.Entities;
using GALREVAN.BaseService.ImportExportCommon.Models;
using GALREVAN.BasePartner.ImportExportExcelBusiness.Model;
using GALREVAN.Dictionary.CountriesProvinces.Client;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Configs;
using GALREVAN.Framework.Constants;
using GALREVAN.Framework.Hangfire;
using GALREVAN.ResContacts.Models;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using static GALREVAN.Framework.Constants.Constants;

namespace GALREVAN.BasePartner.ImportExportExcelBusiness
{
    /// <summary>
    /// Takes the token settings and configuration through the base constructor; the base class also
    /// supplies PrepareFileExport and HandleExportDataToJsonFileAsync, which the JSON export job
    /// uses.
    /// </summary>
    public class ResPartnerImportExportExcelService : BaseImportExportService, IResPartnerImportExportExcelService
    {
        /// <summary>
        /// Looks up partners by code or tax number, pages through them and saves batches; every
        /// call is scoped by the application id passed in.
        /// </summary>
        private readonly IResPartnerService _resPartnerService;
        /// <summary>
        /// Source of the province, district and ward lists that the address cells are matched
        /// against.
        /// </summary>
        private readonly ICountriesProvincesServiceClient _countriesProvincesServiceClient;
        /// <summary>
        /// Supplies WebRootPath, under which both the Import upload folder and the ExcelTemplate
        /// folder sit.
        /// </summary>
        private readonly IWebHostEnvironment _environment;

        
        /// <summary>
        /// Country code passed on every province, district and ward lookup, so addresses are
        /// matched only against this one country's divisions.
        /// </summary>
        private const string vietNamCountryCode = "VN";

        public ResPartnerImportExportExcelService(
            IResPartnerService resPartnerService,
            ICountriesProvincesServiceClient countriesProvincesServiceClient,
            TokenProviderSettings tokenProviderSettings,
            IConfiguration configuration,
            IWebHostEnvironment environment
            )
            : base(tokenProviderSettings, configuration)
        {
            _resPartnerService = resPartnerService;
            _countriesProvincesServiceClient = countriesProvincesServiceClient;
            _environment = environment;
        }
        /// <summary>
        /// Has three outcomes. An empty model comes back when the upload has no bytes or its count
        /// of non-blank columns differs from the template's. Null comes back when a header cell in
        /// A to R is empty or differs from the template. Otherwise the model holds the still-open
        /// workbook, the valid entities and the data-row count. On that last path the ExcelEngine
        /// is not disposed, and the caller owns the workbook and must close it.
        /// </summary>
        public virtual async Task<ValidateImportExcelModel?> ValidateExcel(Guid applicationId, IFormFile file, string type)
        {
            var webRootPath = _environment.WebRootPath;
            var uploadImportPath = Path.Combine(webRootPath, "Import");
            var excelTemplateFolder = Path.Combine(webRootPath, "ExcelTemplate");
            // The template's header row is the reference for both the column count and the header
            // texts checked below.
            var templateFullPath = Path.Combine(excelTemplateFolder, "Template_respartner_Csv.csv");
            bool isValidTemplate = true;
            // The upload copy is written under the web root's "Import" folder, under a name of
            // its own, and removed when it is closed.
            if (!Directory.Exists(uploadImportPath))
            {
                Directory.CreateDirectory(uploadImportPath);
            }
            if (file.Length > 0)
            {
                // Only the file name is kept, so the client cannot choose a folder; a fresh prefix
                // keeps two uploads with the same name apart.
                string fullPath = Path.Combine(uploadImportPath, Guid.NewGuid() + "_" + Path.GetFileName(file.FileName));
                // FileShare.None keeps other handles off the copy while it is being parsed.
                using (var stream = new FileStream(fullPath, FileMode.Create, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.DeleteOnClose))
                {
                    file.CopyTo(stream);
                    // Rewinds after the copy so the workbook is parsed from the first byte;
                    // without this the reader would start at the end of the written data.
                    stream.Position = 0;

                    ExcelEngine excelEngine = new ExcelEngine();
                    excelEngine.Excel.DefaultVersion = ExcelVersion.Excel2013;
                    IWorkbook workbook = excelEngine.Excel.Workbooks.Open(stream);
                    IWorksheet worksheet = workbook.Worksheets[0];

                    // Always nineteen entries, A1 to S1 with empty header cells included, so
                    // countColumn is 19.
                    List<string> listColumns = GetListHeaderRow(templateFullPath);
                    int countColumn = listColumns.Count;

                    List<ResPartnerEntity> listRecordValid = new List<ResPartnerEntity> { };

                    // Counts the upload's non-blank columns, so a sheet with one filled column
                    // more or less, for example only 18, fails here before any header text is
                    // compared.
                    int totalColumn = worksheet.Columns.Where(s => !s.IsBlank).Count();
                    if (countColumn != totalColumn)
                    {
                        isValidTemplate = false;
                        excelEngine.Dispose();
                        // A column-count mismatch returns an empty, non-null model rather than
                        // null, so a null check alone does not catch it.
                        return await Task.Run(() => new ValidateImportExcelModel());
                    }
                    string[] listColumnEx = { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S" };
                    // With countColumn at 19 the loop runs i = 0 to 17 and compares A1 to R1 only;
                    // S1, the error column, is never compared. The letters array must keep at
                    // least countColumn - 1 entries.
                    for (int i = 0; i < countColumn - 1; i++)
                    {
                        string valueExcel = worksheet.Range[listColumnEx[i] + "1"].Value;
                        if (string.IsNullOrEmpty(valueExcel))
                        {
                            isValidTemplate = false;
                            break;
                        }
                        if (!string.IsNullOrEmpty(valueExcel))
                        {
                            string itemData = listColumns[i];
                            // The comparison is exact and case-sensitive, so an extra space or a
                            // different letter case in a header cell fails the template.
                            if (valueExcel != itemData)
                            {
                                isValidTemplate = false;
                                break;
                            }
                        }
                    }
                    if (isValidTemplate == true)
                    {
                        // Accepts only digits, dots, hyphens, slashes, plus signs, parentheses and
                        // whitespace. "+12 (34) 567-890" passes, while "0901abc" or "ext 12"
                        // fails.
                        var phoneNumberRegex = new Regex(@"^[0-9\.\-\/\+\(\)\s]+$");
                        var errorMess = "";
                        // Record count is every row below the header up to the used range's last
                        // row; a blank row in the middle is read and reported like any row missing
                        // its required fields.
                        int totalRecords = worksheet.UsedRange.LastRow - 1;

                        // Provinces are fetched once for the whole upload, as the first page with
                        // size 9999; districts and wards are fetched per row, inside the loop.
                        var listProvince = await _countriesProvincesServiceClient.GetProvinces(applicationId, vietNamCountryCode, 1, 9999);
                        // The sheet row is i + 2 because row 1 is the header, so i = 0 reads row
                        // 2.
                        for (int i = 0; i < totalRecords; i++)
                        {
                            var isValid = true;
                            errorMess = "";

                            // Clears any error text left from an earlier check so that column S
                            // holds only this run's messages.
                            worksheet.Range[$"S{i + 2}"].Value = "";
                            // Every imported partner starts active and flagged as both customer
                            // and supplier, with the type the caller passed in.
                            ResPartnerEntity newRecord = new ResPartnerEntity() { IsActive = true, Customer = true, Supplier = true,Type= type };
                            if (string.IsNullOrEmpty(worksheet.Range[$"A{i + 2}"].Value))
                            {
                                // Each failed check appends its message, the failing cell's
                                // address and "; ". A row missing both code and name therefore
                                // ends up with two entries in S, in column order.
                                errorMess += $"Mã không được bỏ trống" + worksheet.Range[$"A{i + 2}"].Address + "; ";
                                isValid = false;
                            }
                            else
                            {
                                var codeValue = worksheet.Range[$"A{i + 2}"].Value;
                                // Duplicate check is per type, against stored partners and the
                                // rows of this upload already found valid.
                                var resPartner = await _resPartnerService.FindByCodeAsync(applicationId, type, worksheet.Range[$"A{i + 2}"].Value);
                                // Only rows already accepted count here. If the first copy of a
                                // code failed on another field, a later row with the same code is
                                // not reported as a duplicate.
                                if (resPartner != null || listRecordValid.Any(x => x.Code == codeValue))
                                {

                                    errorMess += $"Mã đã tồn tại" + worksheet.Range[$"A{i + 2}"].Address + "; ";
                                    isValid = false;
                                }
                                else
                                {
                                    newRecord.Code = worksheet.Range[$"A{i + 2}"].Value;
                                }
                            }
                            // Column C's fill is reset to white on every checked row.
                            worksheet.Range[$"C{i + 2}"].CellStyle.ColorIndex = ExcelKnownColors.White;
                            if (string.IsNullOrEmpty(worksheet.Range[$"B{i + 2}"].Value))
                            {
                                errorMess += $"Tên không được để trống" + worksheet.Range[$"B{i + 2}"].Address + "; ";
                                isValid = false;
                            }
                            else
                            {
                                newRecord.Name = worksheet.Range[$"B{i + 2}"].Value;

                            }
                            // The display name is optional and is copied as it stands.
                            newRecord.DisplayName = worksheet.Range[$"C{i + 2}"].Value;

                            // Column D decides the partner kind: "0" is a person and "1" a
                            // company. Any other non-empty text, such as "2" or "yes", also counts
                            // as a company.
                            if (string.IsNullOrEmpty(worksheet.Range[$"D{i + 2}"].Value))
                            {
                                errorMess += $"Phân loại không được để trống" + worksheet.Range[$"D{i + 2}"].Address + "; ";
                                isValid = false;
                            }
                            else if (worksheet.Range[$"D{i + 2}"].Value == "0")
                            {
                                newRecord.IsCompany = false;
                            }
                            else if (worksheet.Range[$"D{i + 2}"].Value == "1")
                            {
                                newRecord.IsCompany = true;
                            }
                            else
                            {
                                newRecord.IsCompany = true;
                            }

                            // With D empty nothing is set above, so this test sees whatever
                            // IsCompany the new entity starts with; the missing-D error is already
                            // recorded either way.
                            if (newRecord.IsCompany == true)
                            {
                                // A company must have a tax number.
                                if (string.IsNullOrEmpty(worksheet.Range[$"E{i + 2}"].Value))
                                {
                                    errorMess += $"Mã số thuế không được để trống" + worksheet.Range[$"E{i + 2}"].Address + "; ";
                                    isValid = false;
                                }
                                else
                                {
                                    // The tax-number lookup is not filtered by type, so a number
                                    // stored on any partner type, or on a valid row above, blocks
                                    // the row.
                                    var existInDb = await _resPartnerService.FindByVatAsync(applicationId, worksheet.Range[$"E{i + 2}"].Value);
                                    if (existInDb != null || listRecordValid.Any(x => x.Vat == worksheet.Range[$"E{i + 2}"].Value))
                                    {

                                        errorMess += $"Mã số thuế đã tồn tại" + worksheet.Range[$"E{i + 2}"].Address + "; ";
                                        isValid = false;
                                    }
                                    else
                                    {
                                        newRecord.Vat = worksheet.Range[$"E{i + 2}"].Value;
                                    }
                                }
                            }
                            else
                            {
                                // For a person the tax number is optional. When given, it passes
                                // the same duplicate check as a company's; left empty, it is
                                // stored as null.
                                if (!string.IsNullOrEmpty(worksheet.Range[$"E{i + 2}"].Value))
                                {
                                    var existInDb = await _resPartnerService.FindByVatAsync(applicationId, worksheet.Range[$"E{i + 2}"].Value);
                                    if (existInDb != null || listRecordValid.Any(x => x.Vat == worksheet.Range[$"E{i + 2}"].Value))
                                    {

                                        errorMess += $"Mã số thuế đã tồn tại" + worksheet.Range[$"E{i + 2}"].Address + "; ";
                                        isValid = false;
                                    }
                                    else
                                    {
                                        newRecord.Vat = worksheet.Range[$"E{i + 2}"].Value;
                                    }
                                }
                                else
                                {
                                    newRecord.Vat = null;
                                }
                            }
                            // Function, like website and fax below, is copied with no check.
                            newRecord.Function = worksheet.Range[$"F{i + 2}"].Value;
                            // Email is optional; when present it must pass
                            // StringUtils.IsValidEmail, or the row fails.
                            if (!string.IsNullOrEmpty(worksheet.Range[$"G{i + 2}"].Value))
                            {
                                if (StringUtils.IsValidEmail(worksheet.Range[$"G{i + 2}"].Value))
                                {
                                    newRecord.Email = worksheet.Range[$"G{i + 2}"].Value;
                                }
                                else
                                {
                                    errorMess += $"Email không đúng định dạng" + worksheet.Range[$"G{i + 2}"].Address + "; ";
                                    isValid = false;
                                }
                            }
                            var phone = worksheet.Range[$"H{i + 2}"].Value;
                            if (!string.IsNullOrEmpty(phone))
                            {
                                // The regex runs on the cell's Value, but the number is stored
                                // from the cell's Text property.
                                var phoneNumberMatch = phoneNumberRegex.Match(phone);
                                if (phoneNumberMatch.Success)
                                {
                                    newRecord.PhoneNumber = worksheet.Range[$"H{i + 2}"].Text;
                                }
                                else
                                {
                                    errorMess += $"SĐT không đúng định dạng" + worksheet.Range[$"H{i + 2}"].Address + "; ";
                                    isValid = false;
                                }
                            }

                            // Mobile follows the same rule and regex as the phone number in H.
                            var mobile = worksheet.Range[$"I{i + 2}"].Value;
                            if (!string.IsNullOrEmpty(mobile))
                            {
                                var mobileNumberMatch = phoneNumberRegex.Match(mobile);
                                if (mobileNumberMatch.Success)
                                {
                                    newRecord.Mobile = worksheet.Range[$"I{i + 2}"].Text;
                                }
                                else
                                {
                                    errorMess += $"Số di động không đúng định dạng" + worksheet.Range[$"I{i + 2}"].Address + "; ";
                                    isValid = false;
                                }
                            }
                            newRecord.Website = worksheet.Range[$"J{i + 2}"].Value;
                            newRecord.Fax = worksheet.Range[$"K{i + 2}"].Value;

                            var provinceValue = worksheet.Range[$"L{i + 2}"].Value;
                            // Address parts form a chain: with L empty, M and N are never read.
                            // Names match after trimming, lower-casing and removing Vietnamese
                            // diacritics on both sides, so an unaccented, differently cased
                            // spelling still finds the stored name; the first match wins.
                            if (!string.IsNullOrEmpty(provinceValue))
                            {
                                //province 
                                var province = listProvince.Data.Content.Where(x => Utils.RemoveVietnameseSign(x.Name.Trim().ToLower()) == Utils.RemoveVietnameseSign(provinceValue.Trim().ToLower())).FirstOrDefault();
                                if (province != null)
                                {
                                    newRecord.Province = province.Id.ToString();
                                    newRecord.ProvinceName = province.Name;
                                }
                                else
                                {
                                    // An unknown province fails the row, and because the district
                                    // lookup needs the province id, the district and ward cells
                                    // then go unchecked.
                                    errorMess += $"Tỉnh/TP không tồn tại" + worksheet.Range[$"L{i + 2}"].Address + "; ";
                                    isValid = false;
                                }
                                // District
                                var districtValue = worksheet.Range[$"M{i + 2}"].Value;
                                // Districts are requested for the matched province only, so a
                                // district name belonging to another province is reported as
                                // unknown.
                                if (province != null && !string.IsNullOrEmpty(districtValue))
                                {
                                    var listDistricts = await _countriesProvincesServiceClient.GetDistricts(applicationId, vietNamCountryCode, province.Id, 1, 9999);
                                    var district = listDistricts.Data.Content.Where(x => Utils.RemoveVietnameseSign(x.Name.Trim().ToLower()) == Utils.RemoveVietnameseSign(districtValue.Trim().ToLower())).FirstOrDefault();
                                    if (district != null)
                                    {
                                        newRecord.District = district.Id.ToString();
                                        newRecord.DistrictName = district.Name;
                                    }
                                    else
                                    {
                                        errorMess += $"Quận/Huyện không tồn tại" + worksheet.Range[$"M{i + 2}"].Address + "; ";
                                        isValid = false;
                                    }
                                    //ward
                                    var wardValue = worksheet.Range[$"N{i + 2}"].Value;
                                    // The ward needs both a matched province and a matched
                                    // district. A ward filled in under an empty district cell is
                                    // never read, so it is neither stored nor reported.
                                    if (province != null && district != null && !string.IsNullOrEmpty(wardValue))
                                    {
                                        var listWards = await _countriesProvincesServiceClient.GetWards(
                                    applicationId, vietNamCountryCode, province.Id, district.Id, 1, 9999);
                                        var ward = listWards.Data.Content.Where(x => Utils.RemoveVietnameseSign(x.Name.Trim().ToLower()) == Utils.RemoveVietnameseSign(wardValue.Trim().ToLower())).FirstOrDefault();
                                        if (ward != null)
                                        {
                                            newRecord.Ward = ward.Id.ToString();
                                            newRecord.WardName = ward.Name;
                                        }
                                        else
                                        {
                                            errorMess += $"Phường/Xã không tồn tại" + worksheet.Range[$"N{i + 2}"].Address + "; ";
                                            isValid = false;
                                        }
                                    }
                                }

                            }
                            // The street lines, zip and comment are copied unchecked; the zip is
                            // read through Text.
                            newRecord.Street = worksheet.Range[$"O{i + 2}"].Value;
                            newRecord.Street2 = worksheet.Range[$"P{i + 2}"].Value;
                            newRecord.Zip = worksheet.Range[$"Q{i + 2}"].Text;
                            newRecord.Comment = worksheet.Range[$"R{i + 2}"].Value;

                            // An empty string written here marks a row that passed every check.
                            worksheet.Range[$"S{i + 2}"].Value = errorMess;

                            // Failed rows stay in the workbook with their messages but never reach
                            // the list that gets saved.
                            if (isValid == true)
                            {
                                listRecordValid.Add(newRecord);
                            }
                        }
                        // The workbook is returned open, and ValidTemplate is set true only on
                        // this path.
                        return new ValidateImportExcelModel
                        {
                            Workbook = workbook,
                            ListResPartnerValid = listRecordValid,
                            TotalRecords = totalRecords,
                            ValidTemplate = true
                        };
                    }
                    excelEngine.Dispose();
                    // Reached only when a header cell failed; GetResultValidate turns this null
                    // into ValidTemplate false.
                    return null;
                }
            }
            // For a zero-length upload nothing is written to disk and an empty model comes back.
            return await Task.Run(() => new ValidateImportExcelModel());
        }
        /// <summary>
        /// Returns the checked sheet, with column S filled in, saved as comma-separated text; null
        /// when the header check failed, or the upload was empty or had another column count.
        /// </summary>
        public virtual async Task<MemoryStream> DownloadValidateExcel(Guid applicationId, string webRoot, IFormFile file, string type)
        {
            var dataResult = await ValidateExcel(applicationId, file, type);
            // Both empty models and null fail this test, so only a sheet that passed the header
            // checks is returned.
            if (dataResult?.Workbook != null)
            {
                var msResult = new MemoryStream();
                // Saving with a comma separator writes the checked sheet as CSV, the template's
                // own format, before the workbook is closed.
                dataResult.Workbook.SaveAs(msResult, ",");
                dataResult.Workbook.Close();

                return msResult;
            }
            else return null;
        }
        public virtual async Task<ResPartnerResponseImportExcelModel> ImportExcel(Guid applicationId, IFormFile file, string webRoot, string type, RequestUser actor)
        {
            // Partial success is allowed: rows that passed are saved even when other rows failed,
            // and failed rows show up only through the counts.
            var resultValidate = await this.ValidateExcel(applicationId, file, type);
            // The workbook is closed at once because only the entity list is needed here.
            resultValidate?.Workbook?.Close();
            if (resultValidate != null && resultValidate.ListResPartnerValid.Any())
            {
                // All valid rows go to the store in one call, saved as the user given in actor.
                await _resPartnerService.SaveAsync(applicationId, resultValidate.ListResPartnerValid, actor);
                var responseModel = new ResPartnerResponseImportExcelModel();
                responseModel.ResPartners = resultValidate.ListResPartnerValid;
                responseModel.TotalRecords = resultValidate.TotalRecords;
                responseModel.ValidTemplate = resultValidate.ValidTemplate;
                return responseModel;
            }
            else
            {
                // Nothing is saved here: a header-text mismatch or a sheet with no valid row gives
                // an empty list and zero records.
                return await Task.Run(() => new ResPartnerResponseImportExcelModel() { ResPartners = new List<ResPartnerEntity>(), TotalRecords = 0 });
            }
        }
        public virtual async Task<ResPartnerResponseImportExcelModel> GetResultValidate(Guid applicationId, IFormFile file, string type)
        {
            // Returns what ImportExcel would save, without saving it.
            var resultValidate = await this.ValidateExcel(applicationId, file, type);
            resultValidate?.Workbook?.Close();
            if (resultValidate != null)
            {
                return new ResPartnerResponseImportExcelModel()
                {
                    ResPartners = resultValidate.ListResPartnerValid,
                    TotalRecords = resultValidate.TotalRecords,
                    ValidTemplate = resultValidate.ValidTemplate
                };
            }
            else
            {
                // Only a header-text mismatch reaches this branch, and it is reported as
                // ValidTemplate false.
                return await Task.Run(() => new ResPartnerResponseImportExcelModel() { ResPartners = new List<ResPartnerEntity>(), TotalRecords = 0 ,ValidTemplate=false});
            }

        }
        /// <summary>
        /// The template is copied to a temporary file and opened from the copy, so the shared
        /// template is never held open or changed; each call has a temporary name of its own.
        /// </summary>
        public virtual async Task<MemoryStream> DownloadTemplateExcel(Guid applicationId, RequestUser actor, string type)
        {
            var webRootPath = _environment.WebRootPath;
            var excelTemplateFolder = "ExcelTemplate";
            var templateFullPath = Path.Combine(Path.Combine(webRootPath, excelTemplateFolder), "Template_respartner_Csv.csv");
            var tempPath = Path.Combine(webRootPath, excelTemplateFolder, "Template_respartner_Csv_virtual_" + Guid.NewGuid() + ".csv");
            System.IO.File.Copy(templateFullPath, tempPath, true);
            // Clears any read-only flag copied from the template, so that the delete at the end
            // can remove the temporary file.
            System.IO.File.SetAttributes(tempPath, FileAttributes.Normal);
            MemoryStream stream = new MemoryStream();
            stream.Position = 0;
            // The workbook loads from the temporary copy and is saved unchanged, as CSV, into the
            // returned memory stream.
            using (FileStream inputStream = new FileStream(tempPath, FileMode.Open))
            {
                inputStream.Position = 0;
                ExcelEngine excelEngine = new ExcelEngine();
                IWorkbook workbook = getWorkBook(excelEngine, inputStream);
                workbook.SaveAs(stream, ",");
                excelEngine.Dispose();
                workbook.Close();
            }
            // The temporary file is removed only after the using block has released its handle on
            // it.
            System.IO.File.Delete(tempPath);
            return stream;
        }

        /// <summary>
        /// Writes one page of partners, as chosen by queryString, into a copy of the template and
        /// returns it as CSV. The query's paging decides how many rows appear, unlike
        /// ExportJsonRespartners, which walks every page.
        /// </summary>
        public virtual async Task<MemoryStream> ExportExcelList(Guid applicationId, ResPartnerQueryModel queryString)
        {
            var pagination = await _resPartnerService.GetAllAsync(applicationId, queryString);
            var dataResult = pagination.Content.ToList();
            var msResult = new MemoryStream();
            var webRootPath = _environment.WebRootPath;
            var excelTemplateFolder = "ExcelTemplate";
            var templateFullPath = Path.Combine(webRootPath, excelTemplateFolder, "Template_respartner_Csv.csv");
            var tempPath = Path.Combine(webRootPath, excelTemplateFolder, "Template_respartner_Csv_virtual_" + Guid.NewGuid() + ".csv");
            System.IO.File.Copy(templateFullPath, tempPath, true);
            System.IO.File.SetAttributes(tempPath, FileAttributes.Normal);

            using (FileStream inputStream = new FileStream(tempPath, FileMode.Open))
            {
                ExcelEngine excelEngine = new ExcelEngine();
                IWorkbook workbook = getWorkBook(excelEngine, inputStream);
                IWorksheet worksheet = workbook.Worksheets[0];
                // The style is added to the workbook under the name TableRow once per export and
                // is shared by every filled cell.
                var style = CreateStyleTableRow(workbook);
                if (dataResult != null && dataResult.Count >= 0)
                {
                    for (int i = 0; i < dataResult.Count; i++)
                    {
                        // Partner i goes to row i + 2, below the template header, in the column
                        // order ValidateExcel reads; partner 0 fills row 2.
                        worksheet.Range[$"A{i + 2}"].Value = dataResult[i].Code;
                        worksheet.Range[$"A{i + 2}"].CellStyle = style;
                        worksheet.Range[$"B{i + 2}"].Value = dataResult[i].Name;
                        worksheet.Range[$"B{i + 2}"].CellStyle = style;
                        // Only the width of column S is set; it gets no value and no style.
                        worksheet.Range[$"S{i + 2}"].ColumnWidth = 15;
                        worksheet.Range[$"C{i + 2}"].Value = dataResult[i].DisplayName;
                        worksheet.Range[$"C{i + 2}"].CellStyle = style;
                        // IsCompany true is written as "1" and anything else as "0", the two codes
                        // the import accepts in D.
                        if (dataResult[i].IsCompany == true)
                        {
                            worksheet.Range[$"D{i + 2}"].Value = "1";
                        }
                        else
                        {
                            worksheet.Range[$"D{i + 2}"].Value = "0";
                        }
                        worksheet.Range[$"D{i + 2}"].CellStyle = style;
                        worksheet.Range[$"E{i + 2}"].Value = dataResult[i].Vat;
                        worksheet.Range[$"E{i + 2}"].CellStyle = style;
                        worksheet.Range[$"F{i + 2}"].Value = dataResult[i].Function;
                        worksheet.Range[$"F{i + 2}"].CellStyle = style;
                        worksheet.Range[$"G{i + 2}"].Value = dataResult[i].Email;
                        worksheet.Range[$"G{i + 2}"].CellStyle = style;
                        // Phone, mobile, fax and zip are written through Text; every other column
                        // goes through Value.
                        worksheet.Range[$"H{i + 2}"].Text = dataResult[i].PhoneNumber;
                        worksheet.Range[$"H{i + 2}"].CellStyle = style;
                        worksheet.Range[$"I{i + 2}"].Text = dataResult[i].Mobile;
                        worksheet.Range[$"I{i + 2}"].CellStyle = style;
                        worksheet.Range[$"J{i + 2}"].Value = dataResult[i].Website;
                        worksheet.Range[$"J{i + 2}"].CellStyle = style;
                        worksheet.Range[$"K{i + 2}"].Text = dataResult[i].Fax;
                        worksheet.Range[$"K{i + 2}"].CellStyle = style;
                        worksheet.Range[$"L{i + 2}"].Value = dataResult[i].ProvinceName;
                        worksheet.Range[$"L{i + 2}"].CellStyle = style;
                        worksheet.Range[$"M{i + 2}"].Value = dataResult[i].DistrictName;
                        worksheet.Range[$"M{i + 2}"].CellStyle = style;
                        worksheet.Range[$"N{i + 2}"].Value = dataResult[i].WardName;
                        worksheet.Range[$"N{i + 2}"].CellStyle = style;
                        worksheet.Range[$"O{i + 2}"].Value = dataResult[i].Street;
                        worksheet.Range[$"O{i + 2}"].CellStyle = style;
                        worksheet.Range[$"P{i + 2}"].Value = dataResult[i].Street2;
                        worksheet.Range[$"P{i + 2}"].CellStyle = style;
                        worksheet.Range[$"Q{i + 2}"].Text = dataResult[i].Zip;
                        worksheet.Range[$"Q{i + 2}"].CellStyle = style;
                        worksheet.Range[$"R{i + 2}"].Value = dataResult[i].Comment;
                        worksheet.Range[$"R{i + 2}"].CellStyle = style;
                    }
                    // Autofit runs once, after all rows are written, over the whole used range
                    // including the header.
                    worksheet.UsedRange.AutofitRows();
                    worksheet.UsedRange.AutofitColumns();

                }
                // The sheet is saved as CSV even when there are no partners, which gives a
                // header-only file.
                workbook.SaveAs(msResult, ",");
                excelEngine.Dispose();
                workbook.Close();
            }
            System.IO.File.Delete(tempPath);
            return msResult;
        }

        #region Hangfire
        /// <summary>
        /// Collects every partner of the given type by walking all pages, then writes them to a
        /// JSON file through the base export helpers.
        /// </summary>
        [DisableMultipleQueuedItemsFilter]
        public async Task ExportJsonRespartners(Guid applicationId, string rootPath, string filename, string type)
        {
            var currentPage = 1;

            var queryModel = new ResPartnerQueryModel
            {
                PageSize = 100,
                CurrentPage = currentPage,
                Type= type
            };

            var pagination = await _resPartnerService.GetAllAsync(applicationId, queryModel);
            var totalPages = pagination.TotalPages;
            var resPartners = pagination.Content.ToList();
            // The first page already reported how many pages exist. If the service reports 3, the
            // loop fetches pages 2 and 3 and appends them in order; with 1 page it runs zero
            // times.
            currentPage = 2;
            while (currentPage <= totalPages)
            {
                queryModel.CurrentPage = currentPage;
                pagination = await _resPartnerService.GetAllAsync(applicationId, queryModel);
                resPartners.AddRange(pagination.Content);
                currentPage++;
            }

            // The base class builds the file path from rootPath and filename; the whole list is
            // held in memory before anything is written.
            var filePathExportModel = PrepareFileExport(rootPath, filename);
            await HandleExportDataToJsonFileAsync<IEnumerable<ResPartnerEntity>>(resPartners, filePathExportModel);
        }

        /// <summary>
        /// Loads partners from a JSON array file and saves them all as the internal system user,
        /// stamping each with the given type.
        /// </summary>
        [DisableMultipleQueuedItemsFilter]
        public async Task ImportJsonRespartners(Guid applicationId, string filePath,string type)
        {
            using (StreamReader reader = new StreamReader(filePath))
            {
                var contentFile = reader.ReadToEnd();
                if (string.IsNullOrEmpty(contentFile))
                {
                    // This is thrown outside the try, so it keeps its plain Exception type.
                    throw new Exception("FileContentIsEmpty");
                }

                try
                {

                    var data = JsonConvert.DeserializeObject<List<ResPartnerEntity>>(contentFile);
                    if (data == null || !data.Any())
                    {
                        // A JSON null or an empty array ends the job without saving anything.
                        return;
                    }
                    var internalUser = GALREVAN.Identity.Common.RequestUserUtils.CreateRequestUser(applicationId, Constants.UserConstants.InternalSystemUserId, "InternalSystem");
                    // Any Type already in the file is overwritten, so one file can be loaded under
                    // any type.
                    data.ForEach(x => x.Type= type);
                    await _resPartnerService.SaveAsync(applicationId, data, internalUser);
                }
                catch (Exception ex)
                {
                    // Every failure inside the try, whether from parsing or saving, surfaces as an
                    // ArgumentException that carries only the original message.
                    throw new ArgumentException(ex.Message);
                }


            }
        }

        #endregion

        #region private functions

        /// <summary>
        /// Opens the template itself, not a copy, and reads A1 to S1 in order. The list always has
        /// 19 entries, and empty header cells come through as entries too.
        /// </summary>
        private List<string> GetListHeaderRow(string templateFullPath)
        {
            List<string> list = new List<string>();
            using (FileStream inputStream = new FileStream(templateFullPath, FileMode.Open))
            {
                inputStream.Position = 0;
                ExcelEngine excelEngine = new ExcelEngine();
                IWorkbook workbook = getWorkBook(excelEngine, inputStream);
                IWorksheet worksheet = workbook.Worksheets[0];
                list.Add(worksheet.Range["A1"].Value);
                list.Add(worksheet.Range["B1"].Value);
                list.Add(worksheet.Range["C1"].Value);
                list.Add(worksheet.Range["D1"].Value);
                list.Add(worksheet.Range["E1"].Value);
                list.Add(worksheet.Range["F1"].Value);
                list.Add(worksheet.Range["G1"].Value);
                list.Add(worksheet.Range["H1"].Value);
                list.Add(worksheet.Range["I1"].Value);
                list.Add(worksheet.Range["J1"].Value);
                list.Add(worksheet.Range["K1"].Value);
                list.Add(worksheet.Range["L1"].Value);
                list.Add(worksheet.Range["M1"].Value);
                list.Add(worksheet.Range["N1"].Value);
                list.Add(worksheet.Range["O1"].Value);
                list.Add(worksheet.Range["P1"].Value);
                list.Add(worksheet.Range["Q1"].Value);
                list.Add(worksheet.Range["R1"].Value);
                list.Add(worksheet.Range["S1"].Value);
                excelEngine.Dispose();
                workbook.Close();
            }
            return list;
        }
        /// <summary>
        /// Removes a cell's comment when there is one and does nothing otherwise.
        /// </summary>
        private void RemoveCommentIfExist(IRange range)
        {
            if (range.Comment != null)
            {
                range.Comment.Remove();
            }
        }
        /// <summary>
        /// Sets the range's whole comment text to Times New Roman 12; the range must already carry
        /// a comment.
        /// </summary>
        private void GetCommentStyle(IRange range, IWorkbook workbook)
        {
            var richtext = range.Comment?.RichText;
            var font = workbook.CreateFont();
            font.FontName = "Times New Roman";
            font.Size = 12;
            richtext.SetFont(0, range.Comment.Text.Length, font);
        }
        /// <summary>
        /// Opens the stream as a workbook with Excel 2013 as the default version. On any failure it
        /// disposes the engine and returns null instead of throwing, so the engine cannot be used
        /// after a null result.
        /// </summary>
        public IWorkbook getWorkBook(ExcelEngine excelEngine, FileStream fileStream)
        {
            IWorkbook workbook = null;
            try
            {
                excelEngine.Excel.DefaultVersion = ExcelVersion.Excel2013;
                workbook = excelEngine.Excel.Workbooks.Open(fileStream);
            }
            catch (Exception)
            {
                excelEngine.Dispose();
            }
            return workbook;
        }
        /// <summary>
        /// Builds the bordered style used for exported rows: thin lines on all four edges, Times
        /// New Roman 12, wrapped text and vertical centring. Each call adds a style named TableRow,
        /// and ExportExcelList calls it once per fresh workbook.
        /// </summary>
        private static IStyle CreateStyleTableRow(IWorkbook workbook)
        {
            IStyle NewStyle = workbook.Styles.Add("TableRow");
            NewStyle.Borders[ExcelBordersIndex.EdgeLeft].LineStyle = ExcelLineStyle.Thin;
            NewStyle.Borders[ExcelBordersIndex.EdgeRight].LineStyle = ExcelLineStyle.Thin;
            NewStyle.Borders[ExcelBordersIndex.EdgeTop].LineStyle = ExcelLineStyle.Thin;
            NewStyle.Borders[ExcelBordersIndex.EdgeBottom].LineStyle = ExcelLineStyle.Thin;
            NewStyle.Font.FontName = "Times New Roman";
            NewStyle.Font.Size = 12;

            NewStyle.WrapText = true;

            NewStyle.VerticalAlignment = ExcelVAlign.VAlignCenter;
            return NewStyle;
        }
        #endregion
    }
}
