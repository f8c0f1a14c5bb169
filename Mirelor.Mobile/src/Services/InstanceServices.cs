/*
 * Fetches customers with their instances filtered by a perspective id from the instance API,
 * returning an ErrorHelper error response instead of throwing.
 */
using System.Threading.Tasks;
using Mirelor.Mobile.Helpers;
using Mirelor.Mobile.Models;
using IO.Swagger.Api;
using Newtonsoft.Json;

namespace Mirelor.Mobile.Services
{
    public class InstanceServices : IInstanceServices
    {
        IInstanceApi _instanceApi;
        public InstanceServices(IInstanceApi instanceApi)
        {
            _instanceApi = instanceApi;
        }

        public async Task<ServiceResponse<CustomerWithInstancesDataResponse>> GetInstancesByPerspective(string perspectiveId)
        {
            try
            {
                // GlobalConstants.Perspective names the filter criterion and perspectiveId
                // supplies its value; the reply is converted through a ToJson and deserialize
                // round trip.
                var response = await _instanceApi.GetInstanceByCriteriaAsync(GlobalConstants.Perspective, perspectiveId).ConfigureAwait(false);
                return JsonConvert.DeserializeObject<ServiceResponse<CustomerWithInstancesDataResponse>>(response.ToJson());
            }
            catch (System.Exception e)
            {
                return ErrorHelper.GetServiceErrorObject<CustomerWithInstancesDataResponse>(e);
            }
        }
    }
}
