// Stand-in for the maker's GALREVAN.BaseContact module, which no registry serves here: the partner
// store's contract and a working in-memory store behind it.
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Framework.Business;
using GALREVAN.ResContacts.Models;

namespace GALREVAN.BaseContact.Business.ResPartners
{
    public interface IResPartnerService
    {
        Task<ResPartnerEntity> FindByCodeAsync(Guid applicationId, string type, string code);
        Task<ResPartnerEntity> FindByVatAsync(Guid applicationId, string vat);
        Task<Pagination<ResPartnerEntity>> GetAllAsync(Guid applicationId, ResPartnerQueryModel query);
        Task SaveAsync(Guid applicationId, List<ResPartnerEntity> partners, RequestUser actor);
    }

    /// <summary>
    /// Partners kept in memory per application: a code is looked up within a type, a tax number
    /// across types. Register it as a singleton so that partners live across requests.
    /// </summary>
    public class InMemoryResPartnerService : IResPartnerService
    {
        private const int DefaultPageSize = 20;
        private readonly Dictionary<Guid, List<ResPartnerEntity>> _partners = new Dictionary<Guid, List<ResPartnerEntity>>();

        private List<ResPartnerEntity> Partners(Guid applicationId)
        {
            lock (_partners)
            {
                return _partners.TryGetValue(applicationId, out var list) ? list.ToList() : new List<ResPartnerEntity>();
            }
        }

        public Task<ResPartnerEntity> FindByCodeAsync(Guid applicationId, string type, string code)
        {
            return Task.FromResult(Partners(applicationId).FirstOrDefault(x => x.Type == type && x.Code == code));
        }

        public Task<ResPartnerEntity> FindByVatAsync(Guid applicationId, string vat)
        {
            return Task.FromResult(Partners(applicationId).FirstOrDefault(x => x.Vat == vat));
        }

        public Task<Pagination<ResPartnerEntity>> GetAllAsync(Guid applicationId, ResPartnerQueryModel query)
        {
            var partners = Partners(applicationId).Where(x => string.IsNullOrEmpty(query.Type) || x.Type == query.Type).ToList();
            var pageSize = query.PageSize > 0 ? query.PageSize.Value : DefaultPageSize;
            var page = query.CurrentPage > 0 ? query.CurrentPage.Value : 1;
            return Task.FromResult(new Pagination<ResPartnerEntity>
            {
                Content = partners.Skip((page - 1) * pageSize).Take(pageSize).ToList(),
                TotalPages = (partners.Count + pageSize - 1) / pageSize
            });
        }

        public Task SaveAsync(Guid applicationId, List<ResPartnerEntity> partners, RequestUser actor)
        {
            lock (_partners)
            {
                if (!_partners.TryGetValue(applicationId, out var list))
                {
                    _partners[applicationId] = list = new List<ResPartnerEntity>();
                }
                list.AddRange(partners);
            }
            return Task.CompletedTask;
        }
    }
}
