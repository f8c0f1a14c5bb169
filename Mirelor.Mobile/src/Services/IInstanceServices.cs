/*
 * Contract that fetches, for a perspective id, a ServiceResponse of customer data with instances.
 */
using System.Threading.Tasks;
using IO.Swagger.Api;
using IO.Swagger.Client;
using IO.Swagger.Model;
using System.Net.Http;
using Mirelor.Mobile.Helpers;
using Mirelor.Mobile.Models;
using Mirelor.Mobile.Services.Database;

namespace Mirelor.Mobile.Services
{
    public interface IInstanceServices
    {
        Task<ServiceResponse<CustomerWithInstancesDataResponse>> GetInstancesByPerspective(string perspectiveId);
    }
}
