// Stand-in for the maker's GALREVAN.Identity module, which no registry serves here.
using GALREVAN.Framework.Business;

namespace GALREVAN.Identity.Common
{
    public static class RequestUserUtils
    {
        public static RequestUser CreateRequestUser(Guid applicationId, Guid userId, string name)
        {
            return new RequestUser { ApplicationId = applicationId, UserId = userId, UserName = name };
        }
    }
}
