// An example host: registers the stand-ins and the library, and maps one endpoint a job.
using GALREVAN.BaseContact.Business.ResPartners;
using GALREVAN.BasePartner.ImportExportExcelBusiness;
using GALREVAN.Dictionary.CountriesProvinces.Client;
using GALREVAN.Framework.Business;
using GALREVAN.Identity.Common;
using GALREVAN.ResContacts.Models;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions
{
    Args = args,
    // The build copies the library's template under wwwroot/ExcelTemplate next to this program.
    WebRootPath = Path.Combine(AppContext.BaseDirectory, "wwwroot")
});
builder.Services.AddSingleton<IResPartnerService, InMemoryResPartnerService>();
builder.Services.AddSingleton<ICountriesProvincesServiceClient, CountriesProvincesServiceClient>();
// The library's registration reads a TokenProviderSettings section from configuration. The tests
// show that it throws an ArgumentException when that section is absent, so this host's settings
// must supply it.
builder.Services.RegisterBasePartnerImportExportComponents(builder.Configuration);

var app = builder.Build();
var webRoot = app.Environment.WebRootPath;
// Both JSON endpoints resolve their file names inside this folder under the web root, so a name
// written by export-json can be read back by import-json.
var exportFolder = Path.Combine(webRoot, "Export");
// Each route carries the application id as a GUID segment, so a value that is not a GUID matches
// no route.
var api = app.MapGroup("/api/{applicationId:guid}/respartners");

// The template comes back as CSV bytes. Only this call and the import also take the acting user.
api.MapGet("/template", async (Guid applicationId, string type, IResPartnerImportExportExcelService service) =>
    Csv(await service.DownloadTemplateExcel(applicationId, ExampleUser(applicationId), type)));
// Endpoints that bind an IFormFile carry antiforgery metadata by default. Disabling it lets this
// host, which adds no antiforgery middleware, accept uploads without a token.
api.MapPost("/validate", async (Guid applicationId, string type, IFormFile file, IResPartnerImportExportExcelService service) =>
    Results.Ok(await service.GetResultValidate(applicationId, file, type))).DisableAntiforgery();
// The service gives null when the upload is not in the template's shape, as the tests check, and
// the pattern turns that null into 400 Bad Request.
api.MapPost("/validate/download", async (Guid applicationId, string type, IFormFile file, IResPartnerImportExportExcelService service) =>
    await service.DownloadValidateExcel(applicationId, webRoot, file, type) is { } sheet ? Csv(sheet) : Results.BadRequest()).DisableAntiforgery();
api.MapPost("/import", async (Guid applicationId, string type, IFormFile file, IResPartnerImportExportExcelService service) =>
    Results.Ok(await service.ImportExcel(applicationId, file, webRoot, type, ExampleUser(applicationId)))).DisableAntiforgery();
// [AsParameters] binds CurrentPage, PageSize and Type from the query string. With no paging values
// the in-memory store returns page 1 with 20 partners.
api.MapGet("/export", async (Guid applicationId, [AsParameters] ResPartnerQueryModel query, IResPartnerImportExportExcelService service) =>
    Csv(await service.ExportExcelList(applicationId, query)));
api.MapPost("/export-json", async (Guid applicationId, string type, string filename, IResPartnerImportExportExcelService service) =>
{
    await service.ExportJsonRespartners(applicationId, exportFolder, filename, type);
    return Results.Ok();
});
api.MapPost("/import-json", async (Guid applicationId, string type, string filename, IResPartnerImportExportExcelService service) =>
{
    // Here the host joins folder and name itself, while export-json hands them to the service
    // separately.
    await service.ImportJsonRespartners(applicationId, Path.Combine(exportFolder, filename), type);
    return Results.Ok();
});

app.Run();

// The one acting user of this example.
static RequestUser ExampleUser(Guid applicationId) =>
    RequestUserUtils.CreateRequestUser(applicationId, new Guid("00000000-0000-0000-0000-00000000e001"), "example");

// The service's streams end at their last byte, so the whole buffer is sent.
static IResult Csv(MemoryStream stream) => Results.File(stream.ToArray(), "text/csv");
