// Stand-in for the maker's framework packages (GALREVAN.Framework.*), which no registry serves here:
// only the types and members that the library uses.
using System.Globalization;
using System.Net.Mail;
using System.Text;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using GALREVAN.Framework.Common.Configs;

namespace GALREVAN.Framework.Common.Configs
{
    /// <summary>Bound from the TokenProviderSettings section of the host's configuration.</summary>
    public class TokenProviderSettings
    {
    }
}

namespace GALREVAN.Framework.Business
{
    /// <summary>The user on whose behalf a call runs.</summary>
    public class RequestUser
    {
        public Guid ApplicationId { get; set; }
        public Guid UserId { get; set; }
        public string UserName { get; set; }
    }
}

namespace GALREVAN.Framework.ApiUtils.Responses
{
    /// <summary>One page of results.</summary>
    public class Pagination<T>
    {
        public IEnumerable<T> Content { get; set; }
        public int TotalPages { get; set; }
    }

    /// <summary>The answer of another service: its data.</summary>
    public class ResponseObject<T>
    {
        public T Data { get; set; }
    }
}

namespace GALREVAN.Framework.Constants
{
    public static class Constants
    {
        public static class UserConstants
        {
            public static readonly Guid InternalSystemUserId = new Guid("00000000-0000-0000-0000-000000000001");
        }
    }
}

namespace GALREVAN.Framework.Common
{
    public static class StringUtils
    {
        public static bool IsValidEmail(string email)
        {
            return MailAddress.TryCreate(email, out var address) && address.Address == email && address.Host.Contains('.');
        }
    }

    public static class Utils
    {
        /// <summary>Strips the Vietnamese marks, so that "Hà Nội" reads "Ha Noi".</summary>
        public static string RemoveVietnameseSign(string text)
        {
            var letters = text.Normalize(NormalizationForm.FormD)
                .Where(letter => CharUnicodeInfo.GetUnicodeCategory(letter) != UnicodeCategory.NonSpacingMark);
            return new string(letters.ToArray()).Replace('đ', 'd').Replace('Đ', 'D').Normalize(NormalizationForm.FormC);
        }
    }
}

namespace GALREVAN.Framework.Hangfire
{
    /// <summary>Stands in for the job filter that keeps one queued run of a job; here jobs are called directly.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class DisableMultipleQueuedItemsFilter : Attribute
    {
    }
}

namespace GALREVAN.Framework.BackgroundProcesses.ImportExport
{
    /// <summary>Where one export is written.</summary>
    public class FilePathExportModel
    {
        public string FilePath { get; set; }
    }

    public abstract class BaseImportExportService
    {
        protected BaseImportExportService(TokenProviderSettings tokenProviderSettings, IConfiguration configuration)
        {
        }

        /// <summary>Makes the folder and names the file in it.</summary>
        protected FilePathExportModel PrepareFileExport(string rootPath, string filename)
        {
            Directory.CreateDirectory(rootPath);
            return new FilePathExportModel { FilePath = Path.Combine(rootPath, filename) };
        }

        protected Task HandleExportDataToJsonFileAsync<T>(T data, FilePathExportModel filePathExportModel)
        {
            return File.WriteAllTextAsync(filePathExportModel.FilePath, JsonConvert.SerializeObject(data));
        }
    }
}
