/*
 * Keeps perspectives, each a Perspective row plus PerspectiveFilter rows linking it to customers
 * and instances, in local SQLite tables backed by the API. GetPerspectiveList is cache-first:
 * cached rows return at once with a background refresh when online, an empty cache waits for the
 * API, and each refresh reports through the caller's action. Create and update go only to the API;
 * delete also drops the cached row once the server succeeds. InsertOfflinePerspectiveData stores a
 * perspective made offline as JSON in a third table, then rebuilds cache rows from every stored
 * offline entry and merges them in.
 */
using Mirelor.Mobile.Helpers;
using Mirelor.Mobile.Models;
using System.Threading.Tasks;
using System.Collections.Generic;
using Mirelor.Mobile.Services.Database;
using IO.Swagger.Api;
using IO.Swagger.Model;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Mirelor.Mobile.Views.Screens;

namespace Mirelor.Mobile.Services
{
    /// <summary>
    /// PerspectiveService
    /// </summary>
    public class PerspectiveService: IPerspectiveService
    {
        IPerspectiveApi _perspectiveApi;
        IInstanceApi instanceApi;
        IDbService<Perspective> _perspectiveDbService;
        IDbService<PerspectiveFilter> _perspectiveFilterDbService;
        /// <summary>
        /// Holds perspectives made offline as serialized PerspectiveParams JSON, kept apart from
        /// the cached Perspective rows.
        /// </summary>
        IDbService<PerspectiveOffline> _offlinePerspectiveDbService;
        Perspective perspectiveModel;
        /// <summary>
        /// One injected object is reused for every offline save, and each call overwrites its
        /// fields before writing it.
        /// </summary>
        PerspectiveOffline _perspectiveOffline;
        /// <summary>
        /// Scratch list for InsertOfflinePerspectiveData, replaced with a new list on each call.
        /// </summary>
        List<Perspective> perspectiveListOffline;
        Perspective perspectiveOffline;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="perspectiveApi">Perspective API Resource</param>
        /// <param name="perspectiveDbService">Perspective Database Resource</param>
        /// <param name="perspectiveFilterDbService">Perspective Filter Database Resource</param>
        public PerspectiveService(
            IPerspectiveApi perspectiveApi,
            IDbService<Mirelor.Mobile.Models.Perspective> perspectiveDbService,
            IDbService<Mirelor.Mobile.Models.PerspectiveFilter> perspectiveFilterDbService,
            IDbService<Mirelor.Mobile.Models.PerspectiveOffline> offlinePerspectiveDbService,
            Mirelor.Mobile.Models.PerspectiveOffline perspectiveOffline,
            Mirelor.Mobile.Models.Perspective perspectiveModel
            )
        {
            _perspectiveApi = perspectiveApi;
            _perspectiveDbService = perspectiveDbService;
            _perspectiveFilterDbService = perspectiveFilterDbService;
            _offlinePerspectiveDbService = offlinePerspectiveDbService;
            _perspectiveOffline = perspectiveOffline;
            this.perspectiveModel = perspectiveModel;
        }

        /// <summary>
        /// Get Perspective
        /// </summary>
        /// <returns></returns>
        public async Task<List<Perspective>> GetPerspectiveList(Action<ServiceResponse<PerspectiveData>> action)
        {
            // Cache first, so the screen has perspectives without waiting on the network.
            var offlineData = await GetOfflinePerspectives();

            if (offlineData.Any())
            {
                // Not awaited: cached rows return before the refresh ends, and fresh data arrives
                // only through action. When offline with a filled cache, action is never called.
                if (CheckConnectivity.IsConnected())
                    GetAPIPerspectiveAndInsertOffline(action);

                return offlineData;
            }
            else
            {
                // Empty cache: waits for the API and re-reads. When the call failed, the table is
                // untouched and the list comes back empty.
                await GetAPIPerspectiveAndInsertOffline(action);
                return await GetOfflinePerspectives();
            }
        }

        /// <summary>
        /// Get API Perspective and insert offline
        /// </summary>
        /// <returns>List</returns>
        private async Task GetAPIPerspectiveAndInsertOffline(Action<ServiceResponse<PerspectiveData>> action)
        {
            // The loader covers both the fetch and the cache write, and is hidden before action
            // runs.
            TabsView.ShowLoader?.Invoke(true);
            ServiceResponse<PerspectiveData> responseAPIPerspective = await GetPerspectiveFromAPI();

            // The cache is rewritten only for a successful response with data; action gets the
            // response either way.
            if (responseAPIPerspective.isSuccess && responseAPIPerspective.data != null)
            {
                await InsertOfflinePerspectives(responseAPIPerspective.data.Perspective);
            }
            TabsView.ShowLoader?.Invoke(false);
            action(responseAPIPerspective);
        }

        /// <summary>
        /// Get Perspective from API
        /// </summary>
        /// <returns>list</returns>
        private async Task<ServiceResponse<PerspectiveData>> GetPerspectiveFromAPI()
        {
            try
            {
                // The generated client's result is turned into JSON and read back as the app's
                // ServiceResponse. Any exception, including a failed conversion, becomes an error
                // object, so callers never see a throw from here.
                dynamic response = await _perspectiveApi.GetPerspectivesAsync();
                return JsonConvert.DeserializeObject<ServiceResponse<Mirelor.Mobile.Models.PerspectiveData>>(response.ToJson());
            }
            catch (Exception e)
            {
                return ErrorHelper.GetServiceErrorObject<Mirelor.Mobile.Models.PerspectiveData>(e);
            }
        }

        /// <summary>
        /// Create Perspective
        /// </summary>
        /// <param name="createPerspectiveModel"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<Mirelor.Mobile.Models.CreatePerspectiveResponse>> CreatePerspective(PerspectiveParams createPerspectiveModel)
        {
            ServiceResponse<Mirelor.Mobile.Models.CreatePerspectiveResponse> createPerspectiveResponse = new ServiceResponse<CreatePerspectiveResponse>();
            try
            {
                // Sent to the API only; nothing here writes the new perspective into the local
                // cache.
                dynamic response = await _perspectiveApi.PostPerspectiveAsync(createPerspectiveModel);
                createPerspectiveResponse = JsonConvert.DeserializeObject<ServiceResponse<Mirelor.Mobile.Models.CreatePerspectiveResponse>>(response.ToJson());
            }
            catch (Exception e)
            {
                return ErrorHelper.GetServiceErrorObject<Mirelor.Mobile.Models.CreatePerspectiveResponse>(e);
            }
            return createPerspectiveResponse;
        }

        /// <summary>
        /// Insert Perspective
        /// </summary>
        /// <param name="perspectives"></param>
        private async Task InsertOfflinePerspectives(List<Mirelor.Mobile.Models.Perspective> perspectives, bool replaceAll = true)
        {
            // With replaceAll the table is cleared first, so the per-item lookup only catches
            // duplicates inside the incoming list. Their filters are cleared with them.
            if (replaceAll)
            {
                await _perspectiveDbService.DeleteAllAsync();
                await _perspectiveFilterDbService.DeleteAllAsync();
            }
            foreach (Mirelor.Mobile.Models.Perspective perspective in perspectives)
            {
                try
                {
                    // The whole table is read for every incoming perspective, and ids are compared
                    // ignoring case, so "ABC" and "abc" count as the same. A null id on either
                    // side throws, and the catch skips that perspective.
                    var data = (await _perspectiveDbService.GetAsync()).FirstOrDefault(x => x.UID_Perspective.ToLower().Equals(perspective.UID_Perspective.ToLower()));
                    if (data != null)
                        await _perspectiveDbService.UpdateAsync(perspective);
                    else
                        await _perspectiveDbService.InsertAsync(perspective);
                    // Save filters from perspective (customer, instances)
                    if (perspective.PerspectiveFilters != null && perspective.PerspectiveFilters.Any())
                    {
                        foreach (var perspectiveFilterItem in perspective.PerspectiveFilters)
                        {
                            // Filters are written only once their perspective was written without
                            // throwing, using the same case-insensitive id match.
                            var perspectiveFilter = (await _perspectiveFilterDbService.GetAsync()).FirstOrDefault(x => x.UID_PerspectiveFilter.ToLower().Equals(perspectiveFilterItem.UID_PerspectiveFilter.ToLower()));
                            if (perspectiveFilter != null)
                                await _perspectiveFilterDbService.UpdateAsync(perspectiveFilterItem);
                            else
                                await _perspectiveFilterDbService.InsertAsync(perspectiveFilterItem);
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure on one perspective is logged, and the loop moves on to the next.
                    ErrorHelper.Write(e);
                }
            }
        }

        /// <summary>
        /// Saves a perspective made offline and merges all stored offline perspectives into the
        /// cache. Returns the PerspectiveName of the last stored offline entry processed, which is
        /// not necessarily the one just saved, or an empty string if it fails before reaching them.
        /// </summary>
        public async Task<string> InsertOfflinePerspectiveData(PerspectiveParams perspectiveModel)
        {
            string perspectiveName = string.Empty;
            try
            {

            
            _perspectiveOffline.IsOffline = true;
            _perspectiveOffline.PerspectiveName = perspectiveModel.CustomPerspective.Name;
            // The full request is kept as JSON so it can be rebuilt below into Perspective and
            // filter rows.
            _perspectiveOffline.PerspectiveData = JsonConvert.SerializeObject(perspectiveModel);

            // The name is looked up as the primary key. Because the id lookup returns null on any
            // error, a failed read is treated as "not stored" and leads to an insert.
            if (await _offlinePerspectiveDbService.GetAsync(perspectiveModel.CustomPerspective.Name) != null)
            {
                await _offlinePerspectiveDbService.UpdateAsync(_perspectiveOffline);
            }
            else
            {
                await _offlinePerspectiveDbService.InsertAsync(_perspectiveOffline);
            }

            // Every stored offline entry is rebuilt, not only the one just saved, so earlier
            // offline perspectives are merged again as well.
            var perspectiveOfflineData = await _offlinePerspectiveDbService.GetAsync();

            perspectiveListOffline = new List<Perspective>();

            // One generator serves the whole call. Next(100000, 999999) excludes the upper bound,
            // so filter ids run from 100000 to 999998 and are drawn fresh each time the data is
            // rebuilt.
            Random random = new Random();

            foreach (var item in perspectiveOfflineData)
            {
                perspectiveName = item.PerspectiveName;
                PerspectiveParams modelDetails = JsonConvert.DeserializeObject<PerspectiveParams>(item.PerspectiveData);

                // One Perspective per customer, all sharing UID_Perspective = P_Id. An entry with
                // P_Id 7 and two customers gives two objects with id "7", so
                // InsertOfflinePerspectives inserts the first and takes the update path for the
                // second.
                foreach (var customerData in modelDetails.CustomPerspective.PerspectiveData)
                {
                    // Each pass adds its own Perspective to the list.
                    perspectiveOffline = new Perspective();
                    perspectiveOffline.Created_Date = DateTime.Now;
                    perspectiveOffline.Name_Perspective = item.PerspectiveName;
                    perspectiveOffline.Type_Perspective = GlobalConstants.Customer;
                    perspectiveOffline.UID_Perspective = item.P_Id.ToString();
                    perspectiveOffline.UID_User = customerData.Id;
                    perspectiveOffline.Updated_Date = DateTime.Now;

                    perspectiveOffline.PerspectiveFilters = new List<PerspectiveFilter>();

                    // One filter per instance id listed for that customer, tied to the perspective
                    // through P_Id.
                    foreach (var instanceId in customerData.InstanceId)
                    {
                        PerspectiveFilter perspectiveFilter = new PerspectiveFilter();
                        perspectiveFilter.UID_Customer = customerData.Id;
                        perspectiveFilter.UID_Instance = instanceId;
                        perspectiveFilter.UID_Perspective = item.P_Id.ToString();
                        perspectiveFilter.UID_PerspectiveFilter = random.Next(100000, 999999).ToString();

                        perspectiveOffline.PerspectiveFilters.Add(perspectiveFilter);
                    }
                    perspectiveListOffline.Add(perspectiveOffline);
                }
            }
            // The cached server perspectives stay; only the offline ones' earlier filters go.
            foreach (var staleFilter in (await _perspectiveFilterDbService.GetAsync()).Where(x => perspectiveListOffline.Any(p => p.UID_Perspective == x.UID_Perspective)))
                await _perspectiveFilterDbService.DeleteAsync(staleFilter);
            // replaceAll false keeps the cached server perspectives; the rebuilt rows are matched
            // against them by UID_Perspective.
            await InsertOfflinePerspectives(perspectiveListOffline, false);
            }
            catch (Exception e)
            {
                // Errors are logged, not rethrown; the caller learns only the returned name.
                ErrorHelper.Write(e);
            }
            return perspectiveName;
        }

        /// <summary>
        /// Delete Perspective
        /// </summary>
        /// <param name="perspectiveId"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<Mirelor.Mobile.Models.DeletePerspectiveResponse>> DeletePerspective(string perspectiveId)
        {
            ServiceResponse<Mirelor.Mobile.Models.DeletePerspectiveResponse> deletePerspectiveResponse = new ServiceResponse<DeletePerspectiveResponse>();
            DeletePerspectiveParams perspectiveParams = new DeletePerspectiveParams(perspectiveId);
            try
            {
                // Server first; an exception becomes an error object and leaves the cache
                // untouched.
                dynamic response = await _perspectiveApi.DeletePerspectiveAsync(perspectiveParams);
                deletePerspectiveResponse = JsonConvert.DeserializeObject<ServiceResponse<Mirelor.Mobile.Models.DeletePerspectiveResponse>>(response.ToJson());
            }
            catch (Exception e)
            {
                return ErrorHelper.GetServiceErrorObject<Mirelor.Mobile.Models.DeletePerspectiveResponse>(e);
            }
            // The local row goes only once the server has deleted the perspective.
            if (deletePerspectiveResponse.isSuccess)
                await DeleteOfflinePerspective(perspectiveId);
            return deletePerspectiveResponse;
        }

        /// <summary>
        /// Removes only the cached Perspective row; its PerspectiveFilter rows stay in their table.
        /// </summary>
        private async Task DeleteOfflinePerspective(string perspectiveId)
        {
            try
            {
                // Throws if perspectiveId is null; the catch logs the error.
                var offlineData = (await _perspectiveDbService.GetAsync()).FirstOrDefault(x => x.UID_Perspective.ToLower().Equals(perspectiveId.ToLower()));
                // Finding no row with that id is not an error; nothing is deleted.
                if (offlineData != null)
                    await _perspectiveDbService.DeleteAsync(offlineData);
            }
            catch (Exception e)
            {
                ErrorHelper.Write(e);
            }

        }

        /// <summary>
        /// Get Offline Perspectives
        /// </summary>
        /// <returns></returns>
        private async Task<List<Mirelor.Mobile.Models.Perspective>> GetOfflinePerspectives()
        {
            return await _perspectiveDbService.GetAsync();
        }

        /// <summary>
        /// Update Perspective
        /// </summary>
        /// <param name="updatePerspectiveModel"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<Mirelor.Mobile.Models.StringResponse>> UpdatePerspective(UpdatePerspectiveParams updatePerspectiveModel)
        {
            ServiceResponse<Mirelor.Mobile.Models.StringResponse> updatePerspectiveResponse = new ServiceResponse<StringResponse>();
            try
            {
                // Sent to the API only; the cached copy is not changed here.
                dynamic response = await _perspectiveApi.UpdatePerspectiveAsync(updatePerspectiveModel);
                updatePerspectiveResponse = JsonConvert.DeserializeObject<ServiceResponse<Mirelor.Mobile.Models.StringResponse>>(response.ToJson());
            }
            catch (Exception e)
            {

                return ErrorHelper.GetServiceErrorObject<Mirelor.Mobile.Models.StringResponse>(e);
            }
            return updatePerspectiveResponse;
        }
    }

}
