/*
 * Runs the partner spreadsheet service end to end through the same registration the example host
 * uses, backed by the in-memory partner store, the small place list and the CSV workbook. One host
 * is built once and shared, and each test instance takes a fresh application id so partners saved
 * by other tests never show up in its lookups. Uploads are CSV text: the template's own header
 * line followed by rows padded to 19 cells. Checked or exported sheets are read back as
 * CRLF-separated lines, with a row's errors in column S. The tests cover registration, the
 * template, counts and per-field errors, saving, paged export that re-imports, JSON round trips
 * and wrong-shaped uploads.
 */
using System.Text;
using GALREVAN.BaseContact.Business.ResPartners;
using GALREVAN.BasePartner.ImportExportExcelBusiness;
using GALREVAN.BaseService.Entities;
using GALREVAN.Dictionary.CountriesProvinces.Client;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common.Configs;
using GALREVAN.Identity.Common;
using GALREVAN.ResContacts.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Xunit;

public class ResPartnerImportExportExcelServiceTests
{
    /// <summary>
    /// Registration needs the TokenProviderSettings section to exist, and a configuration section
    /// exists only once it holds some key, so this one key is enough.
    /// </summary>
    private static readonly Dictionary<string, string> Settings = new() { ["TokenProviderSettings:Issuer"] = "tests" };

    // The service joined as the example host joins it: stand-ins, the library's registration, a request scope.
    private static readonly IServiceProvider Host = BuildHost();
    /// <summary>
    /// The web root is wwwroot beside the test binary, where the build copies the template; the
    /// service's Import and Export folders are created beneath it.
    /// </summary>
    private static readonly string WebRoot = Host.GetRequiredService<IWebHostEnvironment>().WebRootPath;
    /// <summary>
    /// Every upload made by Sheet starts with this exact header line, so the service accepts it as
    /// the template.
    /// </summary>
    private static readonly string Header = File.ReadLines(Path.Combine(WebRoot, "ExcelTemplate", "Template_respartner_Csv.csv")).First();

    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own id in the shared
    /// singleton store.
    /// </summary>
    private readonly Guid _app = Guid.NewGuid();
    private readonly IResPartnerService _store = Host.GetRequiredService<IResPartnerService>();
    /// <summary>
    /// The service is registered as scoped (checked below), so it is taken from a scope rather than
    /// from the root provider.
    /// </summary>
    private readonly IResPartnerImportExportExcelService _service = Host.CreateScope().ServiceProvider.GetRequiredService<IResPartnerImportExportExcelService>();
    private readonly RequestUser _user;

    public ResPartnerImportExportExcelServiceTests()
    {
        _user = RequestUserUtils.CreateRequestUser(_app, Guid.NewGuid(), "tests");
    }

    private static IServiceProvider BuildHost()
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { WebRootPath = Path.Combine(AppContext.BaseDirectory, "wwwroot") });
        builder.Configuration.AddInMemoryCollection(Settings);
        builder.Services.AddSingleton<IResPartnerService, InMemoryResPartnerService>();
        builder.Services.AddSingleton<ICountriesProvincesServiceClient, CountriesProvincesServiceClient>();
        builder.Services.RegisterBasePartnerImportExportComponents(builder.Configuration);
        return builder.Build().Services;
    }

    /// <summary>A row of the template's 19 columns: the leading cells given, the rest empty.</summary>
    private static string Row(string cells) => cells + new string(',', 18 - cells.Count(c => c == ','));

    private static IFormFile Upload(string text, string name = "upload.csv")
    {
        var bytes = Encoding.UTF8.GetBytes(text);
        return new FormFile(new MemoryStream(bytes), 0, bytes.Length, "file", name);
    }

    /// <summary>
    /// Rows are joined with "\n" after the header. For example, Sheet(Row("KH01,An,,0")) is two
    /// lines: the header in row 1 and the data in row 2, so that row's errors name cells ending in
    /// 2. Row pads "KH01,An,,0", which has 3 commas, with 15 more to reach 19 cells.
    /// </summary>
    private static IFormFile Sheet(params string[] rows) => Upload(string.Join("\n", rows.Prepend(Header)) + "\n");

    /// <summary>
    /// Empty entries are dropped, so the line end after the last record adds no extra line.
    /// </summary>
    private static string[] Lines(MemoryStream csv) => Encoding.UTF8.GetString(csv.ToArray()).Split("\r\n", StringSplitOptions.RemoveEmptyEntries);

    /// <summary>
    /// Index 18 is the 19th cell, column S, where the service writes a row's errors as message,
    /// cell address and "; ".
    /// </summary>
    private static string ColumnS(string line) => line.Split(',')[18];

    /// <summary>
    /// A page size of 1000 puts every partner of the type in this test's application on one page.
    /// </summary>
    private async Task<List<ResPartnerEntity>> Stored(string type)
    {
        return (await _store.GetAllAsync(_app, new ResPartnerQueryModel { Type = type, PageSize = 1000 })).Content.ToList();
    }

    /// <summary>
    /// These become rows 2 to 4. KH01 has 1 in column D and a tax number in E, KH02 has 0 and none,
    /// and KH03's email "cuc@mail" fails because its host has no dot, giving the error at G4.
    /// </summary>
    private static readonly string[] TwoValidOneInvalid =
    {
        Row("KH01,Công ty An Phát,An Phát,1,0101234567,Giám đốc,info@anphat.vn,024 3823 1234,0912345678"),
        Row("KH02,Nguyễn Văn Bình,,0"),
        Row("KH03,Trần Cúc,,0,,,cuc@mail")
    };

    [Fact]
    public void Register_BindsSettingsAndScopedService_AndFailsWithoutTheSection()
    {
        var services = new ServiceCollection().RegisterBasePartnerImportExportComponents(new ConfigurationBuilder().AddInMemoryCollection(Settings).Build());

        Assert.Contains(services, d => d.ServiceType == typeof(TokenProviderSettings) && d.ImplementationInstance != null);
        Assert.Contains(services, d => d.ServiceType == typeof(IResPartnerImportExportExcelService) && d.Lifetime == ServiceLifetime.Scoped);
        // With an empty configuration the section is missing and registration throws an
        // ArgumentException or a subclass of it.
        Assert.ThrowsAny<ArgumentException>(() => new ServiceCollection().RegisterBasePartnerImportExportComponents(new ConfigurationBuilder().Build()));
    }

    [Fact]
    public async Task DownloadTemplateExcel_GivesOneHeaderRowOfColumnsAToS()
    {
        var lines = Lines(await _service.DownloadTemplateExcel(_app, _user, "customer"));

        var header = Assert.Single(lines).Split(',');
        Assert.Equal(19, header.Length);
        Assert.Equal(new[] { "Mã", "Tên" }, header.Take(2));
        Assert.Equal("Lỗi", header[18]);
    }

    [Fact]
    public async Task GetResultValidate_CountsRowsAndKeepsValidOnes_WithoutSaving()
    {
        var result = await _service.GetResultValidate(_app, Sheet(TwoValidOneInvalid), "customer");

        Assert.True(result.ValidTemplate);
        Assert.Equal(3, result.TotalRecords);
        Assert.Equal(new[] { "KH01", "KH02" }, result.ResPartners.Select(x => x.Code));
        // Validation alone saves nothing to the store.
        Assert.Empty(await Stored("customer"));
    }

    [Fact]
    public async Task DownloadValidateExcel_WritesEachRowsErrorsInColumnS()
    {
        var lines = Lines(await _service.DownloadValidateExcel(_app, WebRoot, Sheet(TwoValidOneInvalid), "customer"));

        // Four lines: the header plus three rows, with only row 4 carrying an error.
        Assert.Equal(4, lines.Length);
        Assert.Equal(new[] { "", "", "Email không đúng định dạngG4; " }, lines.Skip(1).Select(ColumnS));
    }

    [Fact]
    public async Task ImportExcel_SavesValidRowsAndRemovesTheUploadCopy()
    {
        var result = await _service.ImportExcel(_app, Sheet(TwoValidOneInvalid), WebRoot, "customer", _user);

        Assert.True(result.ValidTemplate);
        Assert.Equal(3, result.TotalRecords);
        var stored = await Stored("customer");
        Assert.Equal(new[] { "KH01", "KH02" }, stored.Select(x => x.Code));
        Assert.Equal("0101234567", stored[0].Vat);
        // Directory.GetFiles throws on a missing folder, so this also shows that the import leaves
        // an existing but empty Import folder.
        Assert.Empty(Directory.GetFiles(Path.Combine(WebRoot, "Import")));
    }

    [Fact]
    public async Task ExportExcelList_WritesOnePageInTheTemplatesColumns_ImportableAgain()
    {
        // Three rows are valid here, so with a page size of 2 the first page holds only the first
        // two in saved order.
        await _service.ImportExcel(_app, Sheet(TwoValidOneInvalid[0], TwoValidOneInvalid[1], Row("KH04,Phạm Dũng,,0")), WebRoot, "customer", _user);

        var csv = await _service.ExportExcelList(_app, new ResPartnerQueryModel { Type = "customer", CurrentPage = 1, PageSize = 2 });

        var lines = Lines(csv);
        Assert.Equal(Header, lines[0]);
        Assert.Equal(new[] { "KH01", "KH02" }, lines.Skip(1).Select(line => line.Split(',')[0]));
        // A new application id is used, so the re-check does not report KH01 and KH02 as codes
        // already taken in this test's application.
        var again = await _service.GetResultValidate(Guid.NewGuid(), Upload(Encoding.UTF8.GetString(csv.ToArray())), "customer");
        Assert.Equal(2, again.ResPartners.Count);
        Assert.Equal("024 3823 1234", again.ResPartners[0].PhoneNumber);
    }

    [Fact]
    public async Task ExportJsonRespartners_WritesEveryPageOfTheType()
    {
        // The store holds 101 customers and one supplier; the file must hold all 101 customers in
        // stored order and no supplier.
        var partners = Enumerable.Range(1, 101).Select(i => new ResPartnerEntity { Code = $"KH{i}", Type = "customer" }).ToList();
        await _store.SaveAsync(_app, partners.Append(new ResPartnerEntity { Code = "NCC1", Type = "supplier" }).ToList(), _user);

        await _service.ExportJsonRespartners(_app, Path.Combine(WebRoot, "Export"), $"{_app}.json", "customer");

        // The file lands at the given folder combined with the given name.
        var exported = JsonConvert.DeserializeObject<List<ResPartnerEntity>>(File.ReadAllText(Path.Combine(WebRoot, "Export", $"{_app}.json")));
        Assert.Equal(partners.Select(x => x.Code), exported.Select(x => x.Code));
    }

    [Fact]
    public async Task ImportJsonRespartners_SavesUnderTheGivenType_AndRefusesAnEmptyFile()
    {
        var path = Path.Combine(WebRoot, "Export", $"{_app}.json");
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // The second partner has no type and the first says customer, yet both are saved under the
        // type passed in.
        File.WriteAllText(path, JsonConvert.SerializeObject(new[] { new ResPartnerEntity { Code = "KH01", Type = "customer" }, new ResPartnerEntity { Code = "KH02" } }));

        await _service.ImportJsonRespartners(_app, path, "supplier");

        Assert.Equal(new[] { "KH01", "KH02" }, (await Stored("supplier")).Select(x => x.Code));
        File.WriteAllText(path, "");
        // An empty file throws a plain Exception whose message is "FileContentIsEmpty".
        var error = await Assert.ThrowsAsync<Exception>(() => _service.ImportJsonRespartners(_app, path, "supplier"));
        Assert.Equal("FileContentIsEmpty", error.Message);
    }

    /// <summary>
    /// Each case is row 2 of its sheet. Errors are listed in column order, and several can stack,
    /// as in the first case, where code, name and column D are all empty. In the place cases, Huế
    /// is not in the list (L2). Quận 1 belongs to Hồ Chí Minh, not Hà Nội (M2). Bến Nghé belongs to
    /// Quận 1, not Ba Đình (N2).
    /// </summary>
    [Theory]
    [InlineData(",,An", "Mã không được bỏ trốngA2; Tên không được để trốngB2; Phân loại không được để trốngD2; ")]
    [InlineData("KH01,An,,1", "Mã số thuế không được để trốngE2; ")]
    [InlineData("KH01,An,,0,,,an@", "Email không đúng định dạngG2; ")]
    [InlineData("KH01,An,,0,,,,090x,09a", "SĐT không đúng định dạngH2; Số di động không đúng định dạngI2; ")]
    [InlineData("KH01,An,,0,,,,,,,,Huế", "Tỉnh/TP không tồn tạiL2; ")]
    [InlineData("KH01,An,,0,,,,,,,,Hà Nội,Quận 1", "Quận/Huyện không tồn tạiM2; ")]
    [InlineData("KH01,An,,0,,,,,,,,Hà Nội,Ba Đình,Bến Nghé", "Phường/Xã không tồn tạiN2; ")]
    public async Task ValidateExcel_ReportsEachRejectedFieldInColumnS(string cells, string errors)
    {
        var lines = Lines(await _service.DownloadValidateExcel(_app, WebRoot, Sheet(Row(cells)), "customer"));

        Assert.Equal(errors, ColumnS(lines[1]));
    }

    [Fact]
    public async Task ValidateExcel_MatchesPlacesWithoutMarksOrCase()
    {
        // Names are matched after marks and case are removed, and the partner keeps the list's own
        // spelling.
        var result = await _service.GetResultValidate(_app, Sheet(Row("KH01,An,,0,,,,,,,,HA NOI,ba dinh,Phuc xa")), "customer");

        var partner = Assert.Single(result.ResPartners);
        Assert.Equal(new[] { "Hà Nội", "Ba Đình", "Phúc Xá" }, new[] { partner.ProvinceName, partner.DistrictName, partner.WardName });
    }

    [Fact]
    public async Task ValidateExcel_RefusesACodeTakenWithinTheType_AndATaxNumberTakenInAnyType_OrOnARowAbove()
    {
        await _store.SaveAsync(_app, new List<ResPartnerEntity> { new ResPartnerEntity { Code = "KH01", Type = "customer", Vat = "0101234567" } }, _user);

        var asCustomer = Lines(await _service.DownloadValidateExcel(_app, WebRoot, Sheet(Row("KH01,An,,0")), "customer"));
        var asSupplier = Lines(await _service.DownloadValidateExcel(_app, WebRoot, Sheet(Row("KH01,An,,0")), "supplier"));
        var sameVat = Lines(await _service.DownloadValidateExcel(_app, WebRoot, Sheet(Row("NCC1,Bình,,1,0101234567")), "supplier"));
        // The code in row 3 repeats row 2's, giving A3. The tax number in row 4 repeats row 2's,
        // giving E4. So rows above in the same upload count as taken, as the store does.
        var twice = Lines(await _service.DownloadValidateExcel(_app, WebRoot, Sheet(Row("KH02,An,,1,0309999999"), Row("KH02,Bình,,0"), Row("KH03,Cúc,,1,0309999999")), "customer"));

        Assert.Equal("Mã đã tồn tạiA2; ", ColumnS(asCustomer[1]));
        Assert.Equal("", ColumnS(asSupplier[1]));
        Assert.Equal("Mã số thuế đã tồn tạiE2; ", ColumnS(sameVat[1]));
        Assert.Equal(new[] { "", "Mã đã tồn tạiA3; ", "Mã số thuế đã tồn tạiE4; " }, twice.Skip(1).Select(ColumnS));
    }

    [Fact]
    public async Task ValidateExcel_ReadsEveryRowUpToTheLast_AndReportsABlankRowBetween()
    {
        // Row("") is 18 commas, a blank row between two filled ones. The last row is found from
        // the last filled line, so row 4 is still read.
        var rows = new[] { Row("KH01,An,,0"), Row(""), Row("KH02,Bình,,0") };

        var lines = Lines(await _service.DownloadValidateExcel(_app, WebRoot, Sheet(rows), "customer"));
        var result = await _service.ImportExcel(_app, Sheet(rows), WebRoot, "customer", _user);

        // StartsWith is used because the blank row also gets further errors after the empty code.
        Assert.StartsWith("Mã không được bỏ trốngA3; ", ColumnS(lines[2]));
        // The blank row counts toward the total of 3 but is not saved.
        Assert.Equal(3, result.TotalRecords);
        Assert.Equal(new[] { "KH01", "KH02" }, (await Stored("customer")).Select(x => x.Code));
    }

    [Theory]
    [InlineData("header")]
    [InlineData("columns")]
    [InlineData("empty")]
    public async Task WrongShapedUploads_AreNotValidTemplates_AndGiveNoCheckedSheet(string shape)
    {
        // The three shapes are a header cell renamed, header and row cut to 18 cells, and an empty
        // upload.
        Func<IFormFile> upload = shape switch
        {
            "header" => () => Upload(Header.Replace("Tên,", "Họ tên,") + "\n" + Row("KH01,An,,0")),
            "columns" => () => Upload(Header.Substring(0, Header.LastIndexOf(',')) + "\n" + Row("KH01,An,,0").TrimEnd(',')),
            _ => () => Upload("")
        };

        var result = await _service.GetResultValidate(_app, upload(), "customer");

        Assert.False(result.ValidTemplate);
        Assert.Empty(result.ResPartners);
        // For these shapes the checked sheet is null, which the example host answers with Bad
        // Request.
        Assert.Null(await _service.DownloadValidateExcel(_app, WebRoot, upload(), "customer"));
    }
}
