/*
 * Binds token provider settings from configuration into one shared instance and registers the
 * partner Excel import/export service, returning the same collection so registrations can chain.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using GALREVAN.Framework.Common.Configs;

namespace GALREVAN.BasePartner.ImportExportExcelBusiness
{
    public static class BasePartnerCollectionExtensions
    {
        public static IServiceCollection RegisterBasePartnerImportExportComponents(this IServiceCollection services, IConfiguration configuration)
        {
            // Get returns null when the "TokenProviderSettings" section is absent, and that null
            // is what gets registered below.
            var tokenProviderSettings = configuration.GetSection("TokenProviderSettings").Get<TokenProviderSettings>();
            services.AddSingleton(typeof(TokenProviderSettings), tokenProviderSettings);

            // Scoped gives each DI scope its own service instance.
            services.AddScoped<IResPartnerImportExportExcelService, ResPartnerImportExportExcelService>();
            
            return services;
        }
    }
}
