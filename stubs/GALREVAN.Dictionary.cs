// Stand-in for the maker's countries and provinces dictionary service and its client
// (GALREVAN.Dictionary.CountriesProvinces.Client), which no registry serves here: a working
// replacement over a small set of real Vietnamese provinces, districts and wards.
using GALREVAN.Framework.ApiUtils.Responses;

namespace GALREVAN.Dictionary.CountriesProvinces.Client
{
    /// <summary>A province, district or ward.</summary>
    public class LocationModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public interface ICountriesProvincesServiceClient
    {
        Task<ResponseObject<Pagination<LocationModel>>> GetProvinces(Guid applicationId, string countryCode, int currentPage, int pageSize);
        Task<ResponseObject<Pagination<LocationModel>>> GetDistricts(Guid applicationId, string countryCode, int provinceId, int currentPage, int pageSize);
        Task<ResponseObject<Pagination<LocationModel>>> GetWards(Guid applicationId, string countryCode, int provinceId, int districtId, int currentPage, int pageSize);
    }

    public class CountriesProvincesServiceClient : ICountriesProvincesServiceClient
    {
        // Id, parent id (0 for a province) and name; every place here is in Viet Nam ("VN").
        private static readonly (int Id, int ParentId, string Name)[] Places =
        {
            (1, 0, "Hà Nội"), (2, 0, "Hồ Chí Minh"), (3, 0, "Đà Nẵng"),
            (101, 1, "Ba Đình"), (102, 1, "Hoàn Kiếm"), (103, 1, "Đống Đa"),
            (201, 2, "Quận 1"), (202, 2, "Quận 3"), (301, 3, "Hải Châu"),
            (10101, 101, "Phúc Xá"), (10102, 101, "Trúc Bạch"), (10103, 101, "Điện Biên"),
            (10201, 102, "Hàng Bạc"), (10202, 102, "Hàng Trống"), (10301, 103, "Văn Miếu"),
            (20101, 201, "Bến Nghé"), (20102, 201, "Bến Thành"), (20201, 202, "Võ Thị Sáu"),
            (30101, 301, "Thạch Thang"), (30102, 301, "Hải Châu I")
        };

        public Task<ResponseObject<Pagination<LocationModel>>> GetProvinces(Guid applicationId, string countryCode, int currentPage, int pageSize)
        {
            return Page(countryCode, 0, currentPage, pageSize);
        }

        public Task<ResponseObject<Pagination<LocationModel>>> GetDistricts(Guid applicationId, string countryCode, int provinceId, int currentPage, int pageSize)
        {
            return Page(countryCode, provinceId, currentPage, pageSize);
        }

        public Task<ResponseObject<Pagination<LocationModel>>> GetWards(Guid applicationId, string countryCode, int provinceId, int districtId, int currentPage, int pageSize)
        {
            return Page(countryCode, districtId, currentPage, pageSize);
        }

        private static Task<ResponseObject<Pagination<LocationModel>>> Page(string countryCode, int parentId, int currentPage, int pageSize)
        {
            var places = Places.Where(x => countryCode == "VN" && x.ParentId == parentId).ToList();
            return Task.FromResult(new ResponseObject<Pagination<LocationModel>>
            {
                Data = new Pagination<LocationModel>
                {
                    Content = places.Skip((currentPage - 1) * pageSize).Take(pageSize)
                        .Select(x => new LocationModel { Id = x.Id, Name = x.Name }).ToList(),
                    TotalPages = (places.Count + pageSize - 1) / pageSize
                }
            });
        }
    }
}
